// Stand-in for UnityEngine's audio (engine not available here): sources and the mixer hold their values and stay silent.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        float _volume = 1, _pitch = 1;
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        public float pitch { get => _pitch; set => _pitch = Mathf.Clamp(value, -3, 3); }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Stays playing until Stop, clip or not; Unity's isPlaying turns false when a clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
        public bool ClearFloat(string name) => parameters.Remove(name);
    }
}
