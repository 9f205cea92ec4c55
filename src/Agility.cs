/*
 * Defines agility courses as lists of obstacles whose paths are points relative to the course.
 * Points become island-local through the course's Yaw rotation and Origin, and world positions by
 * adding the island's Center. At finds which obstacle start marker is near a world position. Along
 * walks an obstacle path by distance to place a figure part-way across it. The static constructor
 * builds the one course and puts it in All, which At searches.
 */
using UnityEngine;

namespace GrandLine
{
    /// <summary>
    /// One obstacle on a course. The path is relative to the course origin and runs from the
    /// start marker to the end marker. Seconds is the nominal time spent crossing it.
    /// </summary>
    public class Obstacle
    {
        public string Name;
        public string Verb;
        public ObstacleKind Kind;
        public Vector3[] Path;
        public float Seconds;
        public int Xp;

        /// <summary>
        /// Start and End index Path directly, so an obstacle with an empty Path throws here.
        /// </summary>
        public Vector3 Start => Path[0];
        public Vector3 End => Path[Path.Length - 1];
    }

    /// <summary>
    /// An agility course: obstacles placed in island-local space, relative to the course origin.
    /// </summary>
    public class AgilityCourse
    {
        public string Id;
        public string Name;
        public IslandDef Island;
        public Vector3 Origin;       // island-local; the course builds and reads relative to it
        public float Yaw;
        public int Level;
        public int LapXp;
        public Obstacle[] Obstacles;

        public Quaternion Rotation => Quaternion.Euler(0f, Yaw, 0f);

        /// <summary>
        /// Rotates about the vertical axis by Yaw first, then offsets by Origin. With Yaw 0 and
        /// Origin (-50, 0, 18), the log's start (0, 0, -1) becomes (-50, 0, 17).
        /// </summary>
        public Vector3 Local(Vector3 p) => Origin + (Rotation * p);
        public Vector3 World(Vector3 p) => Island.Center + Local(p);

        /// <summary>Where the course's NPC stands.</summary>
        public Vector3 Middle => Local(new Vector3(9f, 0f, 7.5f));

        /// <summary>The (course, obstacle) marker within reach of a world position.</summary>
        public static (AgilityCourse, int) At(Vector3 world)
        {
            foreach (AgilityCourse c in All)
            {
                for (int i = 0; i < c.Obstacles.Length; i++)
                {
                    // 2.25 is compared against a squared distance, so the reach is 1.5 units from
                    // the start marker. The first course and obstacle in All order that matches
                    // wins.
                    if ((c.World(c.Obstacles[i].Start) - world).sqrMagnitude < 2.25f) return (c, i);
                }
            }
            // The (null, -1) pair is the no-match result, so callers must check for it.
            return (null, -1);
        }

        public const float Reach = 22f;
        public static readonly AgilityCourse Shells;

        public static readonly AgilityCourse[] All;

        // Part-way across a path, for an NPC visibly doing the thing.
        public static Vector3 Along(Vector3[] path, float t)
        {
            // The first pass sums every leg to get the path's full length, so that t in 0..1
            // scales to a distance along it.
            float total = 0f;
            for (int i = 1; i < path.Length; i++) total += Vector3.Distance(path[i - 1], path[i]);
            float target = Mathf.Clamp01(t) * total;
            for (int i = 1; i < path.Length; i++)
            {
                float leg = Vector3.Distance(path[i - 1], path[i]);
                // The final leg takes whatever target remains, so a float remainder can never run
                // past the last point. For legs of 2 and 3 with t = 0.5, the target is 2.5, which
                // exceeds 2, leaving 0.5, and the position lands 0.5/3 of the way along the second
                // leg.
                if (target <= leg || i == path.Length - 1)
                {
                    // A zero-length leg yields its end point instead of dividing by zero.
                    return Vector3.Lerp(path[i - 1], path[i], leg > 0f ? Mathf.Clamp01(target / leg) : 1f);
                }
                target -= leg;
            }
            // Reached only when the path has fewer than two points: a single point is returned as
            // is, and an empty path throws.
            return path[path.Length - 1];
        }

        static AgilityCourse()
        {
            var shells = new AgilityCourse
            {
                Id = "shells",
                Name = "Marine training ground",
                Island = Islands.ShellsTown,
                Origin = new Vector3(-50f, 0f, 18f),
                Yaw = 0f,
                Level = 1,
                LapXp = 40,
            };
            // Log, net, beam, pipe, swing, then over the wall.
            shells.Obstacles = new[]
            {
                new Obstacle { Name = "Log balance", Verb = "Walk-across", Kind = ObstacleKind.Log, Seconds = 5f, Xp = 7,
                    Path = new[] { new Vector3(0f, 0f, -1f), new Vector3(0f, 0.55f, 0.3f), new Vector3(0f, 0.55f, 9.7f), new Vector3(0f, 0f, 11f) } },
                new Obstacle { Name = "Cargo net", Verb = "Climb-over", Kind = ObstacleKind.Net, Seconds = 5f, Xp = 7,
                    Path = new[] { new Vector3(0f, 0f, 12.8f), new Vector3(0f, 0f, 13.9f), new Vector3(0f, 3.5f, 15.05f), new Vector3(0f, 3.6f, 15.35f), new Vector3(0f, 0f, 16.5f), new Vector3(0f, 0f, 17.4f) } },
                new Obstacle { Name = "Balance beam", Verb = "Walk-across", Kind = ObstacleKind.Beam, Seconds = 6f, Xp = 9,
                    Path = new[] { new Vector3(3.2f, 0f, 20f), new Vector3(4.4f, 1.25f, 20f), new Vector3(14.6f, 1.25f, 20f), new Vector3(15.8f, 0f, 20f) } },
                new Obstacle { Name = "Pipe", Verb = "Squeeze-through", Kind = ObstacleKind.Pipe, Seconds = 5f, Xp = 7,
                    Path = new[] { new Vector3(18.5f, 0f, 18.4f), new Vector3(18.5f, 0.1f, 17f), new Vector3(18.5f, 0.1f, 10f), new Vector3(18.5f, 0f, 8.6f) } },
                new Obstacle { Name = "Rope swing", Verb = "Swing-on", Kind = ObstacleKind.Rope, Seconds = 3f, Xp = 9,
                    Path = new[] { new Vector3(18.5f, 0f, 6f), new Vector3(18.5f, 0.7f, 4.4f), new Vector3(18.5f, 1.5f, 2f), new Vector3(18.5f, 0.7f, -0.4f), new Vector3(18.5f, 0f, -2f) } },
                new Obstacle { Name = "Wall", Verb = "Climb-over", Kind = ObstacleKind.Wall, Seconds = 3.5f, Xp = 8,
                    Path = new[] { new Vector3(13f, 0f, -5f), new Vector3(11.3f, 0f, -5f), new Vector3(10.9f, 2.7f, -5f), new Vector3(9.9f, 2.7f, -5f), new Vector3(9.5f, 0f, -5f), new Vector3(8f, 0f, -5f) } },
            };
            // Shells must be assigned before All is built from it, or All would hold null.
            Shells = shells;
            All = new[] { Shells };
        }
    }
}
