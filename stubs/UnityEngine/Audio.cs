// Plain stand-in for Unity's engine audio (UnityEngine): clips and sources hold their values; nothing is played.
using System;

namespace UnityEngine
{
    /// <summary>A clip's shape only: its name, length in samples and rate. There is no sound data.</summary>
    public sealed class AudioClip : Object
    {
        int _samples, _frequency;
        public float length => _frequency > 0 ? (float)_samples / _frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0) throw new ArgumentException("lengthSamples must be positive", nameof(lengthSamples));
            if (channels <= 0) throw new ArgumentException("channels must be positive", nameof(channels));
            if (frequency <= 0) throw new ArgumentException("frequency must be positive", nameof(frequency));
            return new AudioClip { name = name, _samples = lengthSamples, _frequency = frequency };
        }
    }

    /// <summary>Holds what it was told to play and for how long it would be playing; makes no sound.</summary>
    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip _clip;
        [SerializeField] float _volume = 1f;
        [SerializeField] bool _loop;
        [SerializeField] float _spatialBlend;
        float _playingUntil = -1f;

        public AudioClip clip { get => _clip; set => _clip = value; }
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        public bool loop { get => _loop; set => _loop = value; }
        public float spatialBlend { get => _spatialBlend; set => _spatialBlend = Mathf.Clamp01(value); }

        /// <summary>True from Play until the clip's length has passed (for ever while looping), or Stop.</summary>
        public bool isPlaying => _playingUntil >= 0f && (float.IsPositiveInfinity(_playingUntil) || Time.time < _playingUntil);

        public void Play()
        {
            if (_clip == null || !isActiveAndEnabled) return;
            _playingUntil = _loop ? float.PositiveInfinity : Time.time + _clip.length;
        }

        public void Stop() => _playingUntil = -1f;

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !isActiveAndEnabled) return;
            // A one-shot overlaps whatever is playing; only how long something is heard changes.
            float end = Time.time + clip.length;
            if (!float.IsPositiveInfinity(_playingUntil) && end > _playingUntil) _playingUntil = end;
        }

        /// <summary>As in Unity: a temporary object at the point, fully 3D, removed when the clip is over.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Object.Destroy(go, clip.length * Mathf.Max(Time.timeScale, 0.01f));
        }
    }

    /// <summary>The ears: where 3D sounds are heard from.</summary>
    public class AudioListener : Behaviour { }
}
