// Stand-in for UnityEngine.AudioClip / AudioSource / AudioSettings: clips and sources as data; a playing source follows the real-time clock (Time.realtimeSinceStartup) until its clip ends. No sound is made.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal AudioClip() { }

        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public static class AudioSettings
    {
        // The audio clock, in seconds; it runs with real time.
        public static double dspTime => Time.realtimeSinceStartupAsDouble;
    }

    public class AudioSource : Behaviour
    {
        float m_Volume = 1f;
        bool m_Playing;
        double m_Start;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get => m_Volume; set => m_Volume = Math.Clamp(value, 0f, 1f); }

        static double Now => AudioSettings.dspTime;

        double Elapsed => Now - m_Start;

        // Scheduled but not started yet counts as playing, as in Unity.
        public bool isPlaying => m_Playing && clip != null && (loop || Elapsed < clip.length);

        public float time
        {
            get
            {
                if (!isPlaying) return 0f;
                double t = Math.Max(0.0, Elapsed);
                if (loop && clip.length > 0f) t %= clip.length;
                return (float)t;
            }
            set { if (m_Playing) m_Start = Now - value; }
        }

        public void Play()
        {
            if (clip == null) return;
            m_Playing = true;
            m_Start = Now;
        }

        public void PlayScheduled(double time)
        {
            if (clip == null) return;
            m_Playing = true;
            m_Start = time;
        }

        public void Stop() => m_Playing = false;
    }
}
