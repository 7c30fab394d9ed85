// Stand-in for UnityEngine's audio (AudioClip, AudioSource, UnityEngine.Audio.AudioMixer): no sound is decoded or
// played; a playing source's time advances with the frames, and the mixer keeps its named floats.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        bool paused;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float time { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() { if (!paused) time = 0f; paused = false; isPlaying = clip != null; }
        public void Stop() { time = 0f; paused = false; isPlaying = false; }
        public void Pause() { if (isPlaying) { paused = true; isPlaying = false; } }
        public void UnPause() { isPlaying |= paused; paused = false; }

        internal override void Tick(float unscaledDeltaTime)
        {
            if (!isPlaying || clip == null) return;
            time += unscaledDeltaTime;
            if (time < clip.length) return;
            if (loop) time %= clip.length;
            else Stop();
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        public readonly SortedDictionary<string, float> parameters = new SortedDictionary<string, float>();

        /// <summary>
        /// This stub stores any name and returns true, while Unity's AudioMixer returns false for a
        /// name that is not an exposed parameter.
        /// </summary>
        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}
