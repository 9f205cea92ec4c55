using Unity.Netcode;
using UnityEngine;

namespace GrandLine
{
    /// <summary>
    /// Day/night cycle: turns the scene's directional light.
    ///
    /// The clock is the network clock, so every peer sees the same time of day without a single
    /// message.
    /// </summary>
    public class DayNight : MonoBehaviour
    {
        public static float TimeOfDay { get; private set; } = 0.4f;
        public const float CycleSeconds = 1440f; // 24 in-game minutes
        private float _pinned = -1f;

        private static readonly Color DayAmbient = new(0.55f, 0.6f, 0.7f);
        private static readonly Color NightAmbient = new(0.2f, 0.24f, 0.38f);
        private static readonly Color DaySun = new(1f, 0.96f, 0.88f);
        private static readonly Color LowSun = new(1f, 0.62f, 0.38f);
        private static readonly Color Moon = new(0.6f, 0.7f, 1f);

        private Light _sun;

        private void Start()
        {
            // A headless batch-mode process has no one to light for, so the cycle is switched off.
            if (Application.isBatchMode) { enabled = false; return; }
            // The first directional light in the scene is the sun.
            foreach (Light l in FindObjectsByType<Light>(FindObjectsSortMode.None))
            {
                if (l.type == LightType.Directional) { _sun = l; break; }
            }
            // A pinned time wraps into 0-1, so -time 1.25 pins 0.25.
            if (GameArgs.Has("-time")) _pinned = Mathf.Repeat(GameArgs.GetFloat("-time", 0.4f), 1f);
        }

        private void Update()
        {
            if (_sun == null) return;

            NetworkManager net = NetworkManager.Singleton;
            // Server time is shared by all connected peers; offline it falls back to local time
            // since start.
            double t = net != null && net.IsListening ? net.ServerTime.Time : Time.time;
            // The 0.35 offset means a fresh clock at t = 0 starts at 0.35 of the day.
            TimeOfDay = _pinned >= 0f ? _pinned : (float)((t / CycleSeconds + 0.35) % 1.0);

            // 0.25 = dawn. The sun's pitch follows the hour angle and is kept above the horizon.
            float h = (TimeOfDay - 0.25f) * 360f;                        // 0 dawn .. 90 noon .. 180 dusk .. 270 midnight
            // At night h is 180-360, and adding 180 puts the moon on the same sky arc as the sun.
            float pitch = h >= 0f && h <= 180f ? h : h + 180f;
            // For example TimeOfDay 0.1 gives h = -54, then pitch 126.
            if (pitch > 360f) pitch -= 360f;
            // Clamped to 12-168 degrees pitch, so the light never grazes or goes below the
            // horizon.
            pitch = Mathf.Clamp(pitch, 12f, 168f);                       // never flat on the horizon
            _sun.transform.rotation = Quaternion.Euler(pitch, -28f, 0f);

            float sin = Mathf.Sin(h * Mathf.Deg2Rad);                    // +1 noon, -1 midnight
            // Full day from sin 0.3, full night below -0.22, eased in between.
            float day = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(-0.22f, 0.3f, sin));
            Color heat = Color.Lerp(LowSun, DaySun, Mathf.InverseLerp(0.05f, 0.6f, sin));
            _sun.color = Color.Lerp(Moon, heat, day);

            // Weakest (0.45) when sin is near 0 at dawn or dusk; full strength from |sin| 0.2.
            float lowSun = Mathf.Lerp(0.45f, 1f, Mathf.Clamp01(Mathf.Abs(sin) * 5f)); // weak through dawn/dusk
            _sun.intensity = Mathf.Lerp(0.35f, 1.6f, day) * lowSun;
            _sun.shadowStrength = Mathf.Lerp(0.5f, 1f, day);

            Color ambient = Color.Lerp(NightAmbient, DayAmbient, day);
            // A blush of warmth through dawn and dusk.
            float dusk = Mathf.Clamp01(1f - Mathf.Abs(sin) * 3f) * day;
            Color sky = Color.Lerp(ambient, new Color(0.7f, 0.52f, 0.42f), dusk * 0.7f);

            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = Color.Lerp(sky, new Color(0.62f, 0.74f, 0.95f), 0.35f * day) * 1.15f;
            RenderSettings.ambientEquatorColor = sky;
            RenderSettings.ambientGroundColor = Color.Lerp(sky * 0.55f, new Color(0.46f, 0.38f, 0.28f), 0.4f * day);

            RenderSettings.fogColor = Color.Lerp(Color.Lerp(new Color(0.08f, 0.1f, 0.18f), new Color(0.7f, 0.8f, 0.9f), day),
                                                 new Color(0.92f, 0.7f, 0.52f), dusk * 0.6f);

            // Dim the skybox at night and tint it warm at dusk.
            Material skybox = RenderSettings.skybox;
            if (skybox != null)
            {
                // Only set when the skybox shader has the property, so other skybox shaders are
                // left alone.
                if (skybox.HasProperty("_Exposure")) skybox.SetFloat("_Exposure", Mathf.Lerp(0.18f, 1.3f, day));
                if (skybox.HasProperty("_SkyTint")) skybox.SetColor("_SkyTint", Color.Lerp(new Color(0.3f, 0.35f, 0.6f), Color.Lerp(new Color(0.5f, 0.5f, 0.5f), new Color(0.9f, 0.5f, 0.35f), dusk), day));
            }
        }
    }
}
