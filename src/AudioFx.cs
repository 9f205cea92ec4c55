using GrandLine.Audio;
using UnityEngine;

namespace GrandLine.Audio
{
    /// The sounds themselves are missing art: each clip is a silent placeholder, made in code.
    public static class Placeholders
    {
        public const int Rate = 22050;

        /// <summary>A mono clip of the given length with nothing in it.</summary>
        public static AudioClip Silent(string name, float seconds) =>
            AudioClip.Create(name, Mathf.Max(1, Mathf.RoundToInt(seconds * Rate)), 1, Rate, false);
    }
}

namespace GrandLine
{
    /// The game's sound cues: which clip each Sfx plays, how loud, and where.
    /// Positional cues play at their point in the world and are skipped when too far
    /// from the ears to be heard; the rest (level-up, coins, sailing) play flat, as
    /// interface sounds. The sounds are still missing art: every clip is a silent
    /// placeholder of the right length, made in code.
    public static class AudioFx
    {
        /// <summary>
        /// One row per Sfx, in the enum's order: the placeholder's length, the cue's own loudness
        /// (multiplied into the caller's volume), and the least time between two plays of it, so
        /// a crowd of hits in one frame is one sound.
        /// </summary>
        private static readonly (Sfx sfx, float seconds, float gain, float gap)[] Cues =
        {
            (Sfx.Hit,     0.25f, 0.90f, 0.05f),
            (Sfx.Miss,    0.20f, 0.70f, 0.05f),
            (Sfx.Swing,   0.30f, 0.60f, 0.05f),
            (Sfx.Death,   1.20f, 1.00f, 0.10f),
            (Sfx.LevelUp, 2.00f, 1.00f, 0.50f),
            (Sfx.Coin,    0.40f, 0.80f, 0.08f),
            (Sfx.Splash,  0.60f, 0.80f, 0.10f),
            (Sfx.Sizzle,  1.00f, 0.60f, 0.20f),
            (Sfx.Sail,    3.00f, 1.00f, 1.00f),
            (Sfx.Boom,    1.60f, 1.00f, 0.10f),
        };

        /// <summary>A positional cue further than this from the ears is not played.</summary>
        private const float HearingRange = 45f;
        /// <summary>The surf under everything, quiet.</summary>
        private const float AmbienceVolume = 0.35f;
        private const float AmbienceSeconds = 12f;

        private static AudioClip[] _clips;
        private static AudioClip _ambienceClip;
        private static readonly float[] LastPlayed = NewLastPlayed();
        private static AudioSource _flat, _ambience;
        private static AudioListener _ears;

        /// <summary>
        /// Plays a cue at a point in the world, or flat (no point) for the local player's own
        /// interface sounds. Volume 0..1 is scaled by the cue's gain; nothing is played on a
        /// batch-mode server, which has no one to hear it.
        /// </summary>
        public static void Play(Sfx sfx, Vector3? at, float volume)
        {
            if (Application.isBatchMode) return;
            int i = IndexOf(sfx);
            if (i < 0) return;
            float v = Mathf.Clamp01(volume) * Cues[i].gain;
            if (v <= 0f) return;

            float now = Time.time;
            // A clock that went back (a fresh scene) does not count as too soon.
            if (now >= LastPlayed[i] && now - LastPlayed[i] < Cues[i].gap) return;

            AudioClip clip = Clip(i);
            if (at.HasValue)
            {
                if (Ears(out Vector3 ears) && (at.Value - ears).sqrMagnitude > HearingRange * HearingRange) return;
                LastPlayed[i] = now;
                AudioSource.PlayClipAtPoint(clip, at.Value, v);
            }
            else
            {
                LastPlayed[i] = now;
                Source(ref _flat, "Sfx").PlayOneShot(clip, v);
            }
        }

        /// <summary>
        /// Starts the looping sea sound under everything. Called on every local spawn; once it is
        /// going, further calls leave it alone.
        /// </summary>
        public static void StartAmbience()
        {
            if (Application.isBatchMode) return;
            var s = Source(ref _ambience, "Ambience");
            if (s.isPlaying) return;
            if (_ambienceClip == null) _ambienceClip = Placeholders.Silent("ambience-sea", AmbienceSeconds);
            s.clip = _ambienceClip;
            s.loop = true;
            s.spatialBlend = 0f;
            s.volume = AmbienceVolume;
            s.Play();
        }

        private static int IndexOf(Sfx sfx)
        {
            for (int i = 0; i < Cues.Length; i++) if (Cues[i].sfx == sfx) return i;
            return -1;
        }

        private static float[] NewLastPlayed()
        {
            var a = new float[Cues.Length];
            for (int i = 0; i < a.Length; i++) a[i] = float.NegativeInfinity;
            return a;
        }

        /// <summary>The placeholder for a cue, made the first time it is wanted.</summary>
        private static AudioClip Clip(int i)
        {
            if (_clips == null) _clips = new AudioClip[Cues.Length];
            if (_clips[i] == null) _clips[i] = Placeholders.Silent("sfx-" + Cues[i].sfx.ToString().ToLowerInvariant(), Cues[i].seconds);
            return _clips[i];
        }

        /// <summary>
        /// A flat (2D) source on the audio object kept across scenes, made again if the object
        /// was destroyed.
        /// </summary>
        private static AudioSource Source(ref AudioSource source, string name)
        {
            if (source != null) return source;
            var go = new GameObject("AudioFx:" + name);
            Object.DontDestroyOnLoad(go);
            source = go.AddComponent<AudioSource>();
            source.spatialBlend = 0f;
            return source;
        }

        /// <summary>
        /// Where sounds are heard from: the listener, or else the main camera. False when there
        /// is neither, and then nothing is too far away.
        /// </summary>
        private static bool Ears(out Vector3 at)
        {
            if (_ears == null || !_ears.isActiveAndEnabled) _ears = Object.FindFirstObjectByType<AudioListener>();
            if (_ears != null) { at = _ears.transform.position; return true; }
            var cam = Camera.main;
            at = cam != null ? cam.transform.position : Vector3.zero;
            return cam != null;
        }
    }
}
