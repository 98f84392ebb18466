// Part of the engine stand-in (not Unity): audio clips with real sample data, audio sources that know
// what they play and for how long (nothing is heard), and mixers with exposed parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] _data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("Length, channels and frequency of an AudioClip must be greater than 0.");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };
        }
        // offsetSamples counts sample frames; data holds interleaved channels.
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0 || offsetSamples >= samples) return false;
            int start = offsetSamples * channels;
            Array.Copy(data, 0, _data, start, Math.Min(data.Length, _data.Length - start));
            return true;
        }
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0 || offsetSamples >= samples) return false;
            int start = offsetSamples * channels;
            Array.Copy(_data, start, data, 0, Math.Min(data.Length, _data.Length - start));
            return true;
        }
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioSource : Behaviour
    {
        // Play state is not serialized, so a copy made by Instantiate starts silent.
        [NonSerialized] bool _playing;
        [NonSerialized] readonly List<float> _oneShotEnds = new();
        float _pos0, _t0, _pitch = 1f;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool mute { get; set; }
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public float pitch
        {
            get => _pitch;
            set { if (_playing) { _pos0 = Raw; _t0 = Time.time; } _pitch = value; }
        }
        float Raw => _pos0 + (Time.time - _t0) * Math.Abs(_pitch);
        bool ClipRunning => _playing && clip != null && (loop || Raw < clip.length);
        // Play position in seconds of the clip (game time times |pitch|).
        public float time
        {
            get => !ClipRunning ? 0f : loop && clip.length > 0f ? Raw % clip.length : Raw;
            set { _pos0 = value; _t0 = Time.time; }
        }
        public bool isPlaying => ClipRunning || _oneShotEnds.Any(e => Time.time < e);

        bool CanPlay()
        {
            if (enabled && gameObject.activeInHierarchy) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        public void Play()
        {
            if (!CanPlay() || clip == null) return;
            _playing = true; _pos0 = 0f; _t0 = Time.time;
            EngineHost.SoundsStarted.Add((this, clip));
        }
        public void Stop() { _playing = false; _oneShotEnds.Clear(); }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) { Debug.LogWarning("PlayOneShot was called with a null AudioClip."); return; }
            if (!CanPlay()) return;
            _oneShotEnds.RemoveAll(e => e <= Time.time);
            _oneShotEnds.Add(_pitch == 0f ? float.PositiveInfinity : Time.time + clip.length / Math.Abs(_pitch));
            EngineHost.SoundsStarted.Add((this, clip));
        }

        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() => Stop();
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        internal readonly Dictionary<string, float> _exposed = new();
        internal readonly List<AudioMixerGroup> _groups = new();
        // Stands for a mixer asset: the named parameters are exposed at 0 dB. A parameter "<X>Volume" is taken as
        // the volume of a group X under Master (as mixers are usually set up), so FindMatchingGroups("X") finds it.
        public AudioMixer(string name, params string[] exposedParameters)
        {
            this.name = name;
            _groups.Add(new AudioMixerGroup { name = "Master", audioMixer = this });
            foreach (var p in exposedParameters ?? new string[0])
            {
                _exposed[p] = 0f;
                var g = p.EndsWith("Volume") ? p.Substring(0, p.Length - 6) : null;
                if (!string.IsNullOrEmpty(g) && !_groups.Any(x => x.name == g)) _groups.Add(new AudioMixerGroup { name = g, audioMixer = this });
            }
        }

        public bool GetFloat(string name, out float value) => _exposed.TryGetValue(name ?? "", out value);
        public bool SetFloat(string name, float value)
        {
            if (name == null || !_exposed.ContainsKey(name)) return false;
            _exposed[name] = value;
            return true;
        }
        // A group's path is "Master" or "Master/<name>"; every group whose path holds subPath matches.
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => _groups
            .Where(g => (g == _groups[0] ? g.name : "Master/" + g.name).Contains(subPath ?? "", StringComparison.OrdinalIgnoreCase)).ToArray();
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }
}
