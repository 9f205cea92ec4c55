using UnityEngine;

namespace GrandLine
{
    /// Options the player sets in the pause menu. Stored locally — none of this is
    /// worth a network round-trip.
    public static class GameSettings
    {
        const string CameraSpeedKey = "camera-speed";
        const string NameplatesKey = "names-over-heads";
        const string ViewDistanceKey = "view-distance";

        /// How far you can see — the camera's far clip and the distance fog end at.
        /// Higher shows more world, and costs frame rate.
        public const float MinViewDistance = 150;
        public const float MaxViewDistance = 2000;
        public const float DefaultViewDistance = 700;

        public static float ViewDistance
        {
            // Clamped on read too, so a stored value outside 150–2000 still yields a usable
            // distance.
            get => Mathf.Clamp(PlayerPrefs.GetFloat(ViewDistanceKey, DefaultViewDistance),
                               MinViewDistance, MaxViewDistance);
            set
            {
                PlayerPrefs.SetFloat(ViewDistanceKey, Mathf.Clamp(value, MinViewDistance, MaxViewDistance));
                ApplyViewDistance();
            }
        }

        /// Idempotent. The camera and the fog are both chosen here, so a setting change
        /// and a fresh camera can't disagree.
        public static void ApplyViewDistance()
        {
            float distance = ViewDistance;
            Camera cam = Camera.main;
            // The 50 past the fog end keeps geometry drawn until fog has fully covered it; at the
            // default 700 the far clip is 750.
            if (cam != null) cam.farClipPlane = distance + 50f;
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.Linear;
            // Fog starts at 30% of the distance, so at 700 it runs from 210 to 700.
            RenderSettings.fogStartDistance = distance * 0.3f;
            RenderSettings.fogEndDistance = distance;
        }

        /// Mouse-look speed multiplier, clamped to 0.3–2; 1 is the default speed.
        public static float CameraSpeed
        {
            // Unlike ViewDistance, this is clamped only on write, so a stored value outside 0.3–2
            // reads back unchanged.
            get => PlayerPrefs.GetFloat(CameraSpeedKey, 1f);
            set => PlayerPrefs.SetFloat(CameraSpeedKey, Mathf.Clamp(value, 0.3f, 2f));
        }

        public static bool Nameplates
        {
            get => PlayerPrefs.GetInt(NameplatesKey, 0) == 1;
            set => PlayerPrefs.SetInt(NameplatesKey, value ? 1 : 0);
        }

        public static bool Fullscreen
        {
            // Any mode other than Windowed counts as fullscreen, including exclusive and
            // maximized-window modes.
            get => Screen.fullScreenMode != FullScreenMode.Windowed;
            set
            {
                if (value)
                {
                    Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, FullScreenMode.FullScreenWindow);
                }
                else
                {
                    // A modest window, capped at 1280x720.
                    Screen.SetResolution(Mathf.Min(1280, Display.main.systemWidth),
                                         Mathf.Min(720, Display.main.systemHeight),
                                         FullScreenMode.Windowed);
                }
            }
        }
    }
}
