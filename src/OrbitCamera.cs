using UnityEngine;
using UnityEngine.InputSystem;

namespace GrandLine
{
    /// <summary>
    /// On the main camera: follows the local pirate from above and behind, and orbits round them
    /// with the middle mouse button held, zooming with the wheel. GameSettings.CameraSpeed scales both.
    /// </summary>
    public class OrbitCamera : MonoBehaviour
    {
        public static OrbitCamera Instance { get; private set; }

        public float Distance = 14f;
        public float Pitch = 48f;
        public float Yaw;
        /// <summary>The camera looks at this height above the pirate's feet.</summary>
        public float Height = 1.2f;
        private const float MinDistance = 5f, MaxDistance = 32f, MinPitch = 15f, MaxPitch = 80f;
        private const float DegreesPerPixel = 0.25f, Follow = 10f;
        private Transform _target;

        void Awake() => Instance = this;

        void Start() => GameSettings.ApplyViewDistance();

        /// <summary>Follow this from now on, starting right behind it rather than gliding in.</summary>
        public void SetTarget(Transform target)
        {
            _target = target;
            if (target != null) Place(1f);
        }

        void LateUpdate()
        {
            if (_target == null) return;
            var mouse = Mouse.current;
            if (mouse != null && !HudController.PointerOverUI)
            {
                float speed = GameSettings.CameraSpeed;
                if (mouse.middleButton.isPressed)
                {
                    Vector2 d = mouse.delta.ReadValue();
                    Yaw += d.x * DegreesPerPixel * speed;
                    Pitch = Mathf.Clamp(Pitch - d.y * DegreesPerPixel * speed, MinPitch, MaxPitch);
                }
                float wheel = mouse.scroll.ReadValue().y;
                if (wheel != 0f) Distance = Mathf.Clamp(Distance - Mathf.Sign(wheel) * speed, MinDistance, MaxDistance);
            }
            Place(Mathf.Clamp01(Time.deltaTime * Follow));
        }

        /// <summary>Moves a share t of the way to the orbit point, then looks at the pirate.</summary>
        void Place(float t)
        {
            Vector3 focus = _target.position + Vector3.up * Height;
            Vector3 goal = focus - Quaternion.Euler(Pitch, Yaw, 0f) * Vector3.forward * Distance;
            transform.position = Vector3.Lerp(transform.position, goal, t);
            transform.LookAt(focus);
        }
    }
}
