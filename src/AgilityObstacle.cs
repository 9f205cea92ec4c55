using UnityEngine;

namespace GrandLine
{
    /// A place on the rooftop course. Standing here offers the next
    /// obstacle up; the course itself lives in AgilityCourse, so this
    /// component only records which one it belongs to and where on its
    /// route it sits.
    public class AgilityObstacle : Interactable
    {
        /// <summary>
        /// Course and Index are set together on spawn from this object's position; a spot that
        /// matches no course keeps a null Course and Index -1, and Def stays null.
        /// </summary>
        public AgilityCourse Course { get; private set; }
        public int Index { get; private set; } = -1;
        /// <summary>
        /// Guards both halves so an unplaced spot yields null instead of indexing into a missing
        /// course.
        /// </summary>
        public Obstacle Def => Course == null || Index < 0 ? null : Course.Obstacles[Index];
        public override string Verb => Def == null ? "Use" : Def.Verb;
        public override bool IsObject => true;

        /// <summary>
        /// Lookup happens before base.OnNetworkSpawn so the display name and collider are ready by
        /// the time the base class runs.
        /// </summary>
        public override void OnNetworkSpawn()
        {
            (Course, Index) = AgilityCourse.At(transform.position);
            if (Def != null)
            {
                DisplayName = Def.Name;
                var box = gameObject.AddComponent<BoxCollider>();
                var lo = Vector3.positiveInfinity;
                var hi = Vector3.negativeInfinity;
                // Bounds the obstacle's whole route in this object's local space, so the click box
                // covers the path even when the route starts away from the pivot.
                foreach (var p in Def.Path)
                {
                    var l = transform.InverseTransformPoint(Course.World(p));
                    lo = Vector3.Min(lo, l);
                    hi = Vector3.Max(hi, l);
                }
                // Centre lifted 0.6 so the box sits over the ground rather than half below it.
                box.center = (lo + hi) / 2 + Vector3.up * 0.6f;
                // Pads the route by 1 x 1.2 x 1 and never lets it shrink below 1.2 x 1.6 x 1.2; a
                // single-point path still gets a 1.2 x 1.6 x 1.2 box.
                box.size = Vector3.Max(hi - lo + new Vector3(1, 1.2f, 1), new Vector3(1.2f, 1.6f, 1.2f));
            }
            base.OnNetworkSpawn();
        }

        public override void Interact(PlayerController player)
        {
            if (Def == null) return;
            // The level gate is per course, not per obstacle, so every obstacle on a course asks
            // for the same Agility level.
            if (player.SkillLevel(Skill.Agility) < Course.Level)
            {
                player.Notify($"You need an Agility level of {Course.Level} to use this course.");
                return;
            }
            player.RunObstacle(this);
        }
    }
}
