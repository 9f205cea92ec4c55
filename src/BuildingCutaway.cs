using System.Collections.Generic;
using UnityEngine;

namespace GrandLine
{
    /// <summary>
    /// Dollhouse walls for an interior you enter: the roof disappears when your character is
    /// under it, and each wall facing the camera hides.
    ///
    /// The cutaway only switches renderers on this machine, so it follows the local player alone.
    /// </summary>
    public class BuildingCutaway : MonoBehaviour
    {
        private readonly List<Renderer> _roof = new();
        private readonly List<(Renderer, Vector3)> _walls = new();
        private float _halfW, _halfD, _height;
        private bool _inside;

        public void Init(float width, float depth, float height)
        {
            _halfW = width / 2f;
            _halfD = depth / 2f;
            _height = height;
        }

        public void AddRoof(GameObject go)
        {
            if (go == null) return;
            // The true argument includes inactive children, so renderers switched off now still
            // get toggled later.
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true)) _roof.Add(r);
        }

        public void AddWall(GameObject go, Vector3 outward)
        {
            if (go == null) return;
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true)) _walls.Add((r, outward));
        }

        private void LateUpdate()
        {
            PlayerController local = PlayerController.Local;
            Camera cam = Camera.main;
            bool inside = false;

            if (local != null && cam != null)
            {
                Vector3 p = transform.InverseTransformPoint(local.transform.position);
                // Tested in building-local space, so rotation and position are handled. The box is
                // centred on the pivot with no lower bound on height.
                inside = Mathf.Abs(p.x) < _halfW && Mathf.Abs(p.z) < _halfD && p.y < _height;
            }

            // Nothing to change while the player stays outside — leave the renderers alone.
            if (!inside && !_inside) return;
            _inside = inside;

            foreach (Renderer r in _roof) if (r != null) r.enabled = !inside;

            Vector3 toCam = Vector3.zero;
            if (inside)
            {
                // Direction to the camera flattened to the floor plane, so camera pitch does not
                // change which walls hide.
                toCam = transform.InverseTransformDirection(cam.transform.position - transform.position);
                toCam.y = 0f;
                toCam.Normalize();
            }
            foreach ((Renderer r, Vector3 outward) in _walls)
            {
                // A wall hides when its outward direction is within about 72 degrees of the camera
                // direction (dot of 0.3 or more).
                if (r != null) r.enabled = !inside || Vector3.Dot(outward, toCam) < 0.3f;
            }
        }
    }
}
