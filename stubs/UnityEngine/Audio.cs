// Stand-in for the Unity engine: everything heard (AudioSource, filters, AudioMixer).
// Plain objects that hold what is set on them; nothing plays.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioSource : Behaviour { }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
    }

    public class AudioReverbFilter : Behaviour { }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}
