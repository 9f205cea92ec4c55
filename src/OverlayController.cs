using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UIElements;

namespace GrandLine
{
    /// <summary>
    /// The screen-space overlay drawn over the whole 3D world.
    ///
    /// Owns the overlay layer in the UIDocument (`#overlay`) and puts a plate above every
    /// registered target. Each plate holds a name, a health bar and a speech bubble. It is
    /// positioned every frame by projecting the target's head into the panel. The overlay also
    /// shows floating damage numbers and a single wayfinding marker.
    ///
    /// Everything on the overlay is pick-disabled. It is only the picture, never the control, so
    /// no element on it may intercept a click that was meant for the world.
    /// </summary>
    [RequireComponent(typeof(UIDocument))]
    public class OverlayController : MonoBehaviour
    {
        /// <summary>
        /// Plates and splats anchor this far above the target's pivot, in world units, so they sit
        /// over the head rather than at the feet.
        /// </summary>
        private const float HeadHeight = 2.55f;
        private const float SplatSeconds = 1.1f;
        /// <summary>
        /// Squared before comparing; at 110 the cutoff is 12100 in squared distance.
        /// </summary>
        private const float PlateRange = 110f;
        private const float PlateRow = 17f;
        /// <summary>
        /// A plate is lifted at most five rows; past that it is placed where it lands even if it
        /// still overlaps.
        /// </summary>
        private const int MaxLift = 5;

        public static OverlayController Instance { get; private set; }

        private VisualElement _layer;
        private readonly Dictionary<INameplate, Plate> _plates = new();
        private readonly List<Splat> _splats = new();
        private readonly List<INameplate> _stale = new();
        /// <summary>
        /// Plate, panel position and sort key for each plate placed this frame; the local player's
        /// own plate gets -1 so it claims its spot first.
        /// </summary>
        private readonly List<(Plate, Vector2, float)> _visible = new();
        private readonly List<Rect> _taken = new();

        // What the player is pointing at. Its name is shown even when nameplates are switched off.
        public static INameplate Hovered;

        private void Awake()
        {
            // Last one awakened wins; callers reach the overlay through this.
            Instance = this;
        }

        private void OnEnable()
        {
            _layer = GetComponent<UIDocument>().rootVisualElement.Q("overlay");
            _marker = new Label();
            _marker.AddToClassList("quest-marker");
            _marker.pickingMode = PickingMode.Ignore;
            _marker.style.display = DisplayStyle.None;
            _layer.Add(_marker);
        }

        // --- world marker: a guide that points at a place in the world ---------------------------
        //
        // When the world position is off-screen, the marker is clamped to the screen edge and
        // turns into an arrow.
        private Label _marker;

        /// <summary>Show a screen-space marker for a world position, or pass NaN to hide it.</summary>
        public void ShowMarker(Vector3 world, string label)
        {
            Camera cam = Camera.main;
            if (cam == null || _layer == null || _layer.panel is null || float.IsNaN(world.x))
            {
                HideMarker();
                return;
            }

            Vector3 vp = cam.WorldToViewportPoint(world);
            bool behind = vp.z <= 0f;
            if (behind)
            {
                // Behind the camera: mirror it across the centre, then push it out along that line
                // to the nearer edge.
                vp = new Vector3(1f - vp.x, 1f - vp.y, -vp.z);
                Vector2 edge = new Vector2(vp.x - 0.5f, vp.y - 0.5f);
                if (edge.sqrMagnitude < 1e-6f) edge = Vector2.down;
                edge /= 2f * Mathf.Max(Mathf.Abs(edge.x), Mathf.Abs(edge.y));
                vp = new Vector3(0.5f + edge.x, 0.5f + edge.y, vp.z);
            }

            var resolved = _layer.resolvedStyle;
            float w = resolved.width, h = resolved.height;
            // Before the first layout pass the resolved size is NaN or zero; hide rather than
            // clamp to a negative range.
            if (!(w > 0f) || !(h > 0f)) { HideMarker(); return; }

            float x = vp.x * w;
            float y = (1f - vp.y) * h;
            // Within 2% of an edge counts as off-screen, so the distance text and arrow appear
            // just before the clamp bites.
            bool offscreen = behind || vp.x is < 0.02f or > 0.98f || vp.y is < 0.02f or > 0.98f;

            const float margin = 60f;
            // Keeps the marker 60 panel units inside every edge; on a panel narrower than 120 the
            // clamp range inverts.
            x = Mathf.Clamp(x, margin, w - margin);
            y = Mathf.Clamp(y, margin, h - margin);

            float metres = Vector3.Distance(cam.transform.position, world);
            _marker.style.display = DisplayStyle.Flex;
            _marker.style.left = x;
            _marker.style.top = y;
            // When clamped to the edge, say how far it is rather than just that it is somewhere.
            _marker.text = offscreen ? $"◆ {label}  {metres:0}m ▸" : $"◆ {label}";
            _marker.EnableInClassList("off-screen", offscreen);
        }

        /// <summary>Hide the world marker.</summary>
        public void HideMarker()
        {
            if (_marker != null) _marker.style.display = DisplayStyle.None;
        }

        // --- registration ----------------------------------------------------------------------

        public void Register(INameplate target)
        {
            // Registering twice is a no-op, and so is registering before OnEnable has found the
            // layer.
            if (_layer == null || _plates.ContainsKey(target)) return;

            var plate = new Plate();
            plate.Root = new VisualElement();
            plate.Root.AddToClassList("plate");
            plate.Root.pickingMode = PickingMode.Ignore;

            plate.Bubble = new Label();
            plate.Bubble.AddToClassList("bubble");
            plate.Bubble.pickingMode = PickingMode.Ignore;
            plate.Root.Add(plate.Bubble);

            plate.Name = new Label();
            plate.Name.AddToClassList("plate-name");
            plate.Name.AddToClassList(target.PlateIsPlayer ? "player" : "enemy");
            plate.Name.pickingMode = PickingMode.Ignore;
            plate.Root.Add(plate.Name);

            plate.Bar = new VisualElement();
            plate.Bar.AddToClassList("plate-bar");
            plate.Bar.pickingMode = PickingMode.Ignore;
            plate.Fill = new VisualElement();
            plate.Fill.AddToClassList("plate-fill");
            plate.Fill.pickingMode = PickingMode.Ignore;
            plate.Bar.Add(plate.Fill);
            plate.Root.Add(plate.Bar);

            _layer.Add(plate.Root);
            _plates[target] = plate;
        }

        public void Unregister(INameplate target)
        {
            if (!_plates.TryGetValue(target, out Plate plate)) return;
            plate.Root.RemoveFromHierarchy();
            _plates.Remove(target);
        }

        /// <summary>
        /// A damage number or a miss, anchored where the blow landed. It rises and fades on its
        /// own; the caller only names the moment.
        /// </summary>
        public void ShowHit(Transform anchor, int damage)
        {
            if (_layer == null || anchor == null) return;

            var label = new Label(damage.ToString());
            label.AddToClassList("splat");
            // Zero or less is styled as a miss; the number is still printed.
            label.AddToClassList(damage > 0 ? "hit" : "miss");
            label.pickingMode = PickingMode.Ignore;
            _layer.Add(label);

            // LastPos lets the number keep rising where the blow landed after the anchor is
            // destroyed.
            _splats.Add(new Splat { Label = label, Anchor = anchor, LastPos = anchor.position, Born = Time.time });
        }

        private void LateUpdate()
        {
            Camera cam = Camera.main;
            if (cam == null || _layer == null || _layer.panel is null) return;

            _stale.Clear();
            _visible.Clear();

            foreach (KeyValuePair<INameplate, Plate> pair in _plates)
            {
                INameplate target = pair.Key;
                Plate plate = pair.Value;
                Transform anchor = target.PlateAnchor;

                // The Object cast catches Unity objects already destroyed, which compare equal to
                // null though the reference is not.
                if (anchor == null || (target is Object obj && obj == null))
                {
                    _stale.Add(target);
                    continue;
                }

                Vector3 head = anchor.position + Vector3.up * HeadHeight;

                // Out of range means out of the way, not merely unrendered: a plate sitting at its
                // last known place would float over empty ground once the thing has gone.
                if ((head - cam.transform.position).sqrMagnitude > PlateRange * PlateRange)
                {
                    plate.Root.style.display = DisplayStyle.None;
                    continue;
                }

                // Behind the camera: Place hides the plate, and it is left out of decluttering.
                if (!Place(cam, plate.Root, head, out Vector2 panelPos)) continue;
                _visible.Add((plate, panelPos, target is PlayerController pc && pc.IsOwner ? -1f : (head - cam.transform.position).sqrMagnitude));

                // Ground items show their name only while hovered, whatever the nameplate setting.
                bool shown = target == Hovered || (GameSettings.Nameplates && target is not GroundItem);
                plate.Name.text = target.PlateName;
                plate.Name.style.display = shown ? DisplayStyle.Flex : DisplayStyle.None;

                int max = target.PlateMaxHp;
                // A damaged, living target shows its bar even when nameplates are off; dead
                // targets do not.
                bool wounded = max > 0 && target.PlateHp < max && !target.PlateDead;
                plate.Bar.style.display = max > 0 && (shown || wounded) ? DisplayStyle.Flex : DisplayStyle.None;
                // HP is clamped so overheal or negative HP cannot push the fill past 0-100%.
                if (max > 0) plate.Fill.style.width = Length.Percent(100f * Mathf.Clamp(target.PlateHp, 0, max) / max);

                plate.Root.style.opacity = target.PlateDead ? 0.35f : 1f;

                // Speech bubble over the plate.
                string say = target.PlateBubble;
                bool spoken = !string.IsNullOrEmpty(say);
                plate.Bubble.style.display = spoken ? DisplayStyle.Flex : DisplayStyle.None;
                if (spoken) plate.Bubble.text = say;
            }

            // Removed after the loop because the dictionary cannot change while it is enumerated.
            foreach (INameplate gone in _stale) Unregister(gone);

            // Plates at the same range project to the same spot and would print on top of each
            // other: sort the visible plates front to back and lift a plate that would land on one
            // already placed, one row at a time.
            Declutter();

            // Walked backwards so RemoveAt does not skip the next splat.
            for (int i = _splats.Count - 1; i >= 0; i--)
            {
                Splat splat = _splats[i];
                float t = (Time.time - splat.Born) / SplatSeconds;
                if (t >= 1f)
                {
                    splat.Label.RemoveFromHierarchy();
                    _splats.RemoveAt(i);
                    continue;
                }

                if (splat.Anchor != null) splat.LastPos = splat.Anchor.position;

                // Rises from 1.6 to 2.8 units above the anchor over its 1.1 s life.
                Vector3 from = splat.LastPos + Vector3.up * (1.6f + t * 1.2f);
                Place(cam, splat.Label, from, out _);
                // Quadratic fade: at half life opacity is still 0.75, then it drops off fast.
                splat.Label.style.opacity = 1f - t * t;
            }
        }

        private void Declutter()
        {
            _visible.Sort((a, b) => a.Item3.CompareTo(b.Item3));
            _taken.Clear();
            foreach ((Plate plate, Vector2 from, float _) in _visible)
            {
                // Width is floored at 40; before layout it resolves to NaN, and Max returns NaN
                // then, so 120 is used.
                float w = Mathf.Max(40f, plate.Name.resolvedStyle.width); if (float.IsNaN(w)) w = 120f;
                // The rectangle sits one row plus 8 above the anchor point, where the name text is
                // drawn.
                Rect r = new(from.x - w / 2f, from.y - PlateRow - 8f, w, PlateRow);
                int lift = 0;
                while (lift < MaxLift && Overlaps(r)) { lift++; r.y -= PlateRow; }
                // Only top moves; the rectangle taken is the lifted one, so later plates stack
                // above it.
                plate.Root.style.top = from.y - (lift * PlateRow);
                _taken.Add(r);
            }
        }

        private bool Overlaps(Rect r)
        {
            foreach (Rect t in _taken) if (t.Overlaps(r)) return true;
            return false;
        }

        private bool Place(Camera cam, VisualElement element, Vector3 world, out Vector2 panelPos)
        {
            Vector3 viewport = cam.WorldToViewportPoint(world);
            // Points behind the camera would project mirrored onto the screen, so they are hidden
            // instead.
            if (viewport.z <= 0f)
            {
                element.style.display = DisplayStyle.None;
                panelPos = default;
                return false;
            }

            panelPos = RuntimePanelUtils.CameraTransformWorldToPanel(_layer.panel, world, cam);
            element.style.display = DisplayStyle.Flex;
            element.style.left = panelPos.x;
            element.style.top = panelPos.y;
            return true;
        }

        private class Plate
        {
            public VisualElement Root;
            public Label Name;
            public Label Bubble;
            public VisualElement Bar;
            public VisualElement Fill;
        }

        private class Splat
        {
            public Label Label;
            public Transform Anchor;
            public Vector3 LastPos;
            public float Born;
        }
    }
}
