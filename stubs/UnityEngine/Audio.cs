// Stand-in for Unity's audio: nothing is heard, but an AudioSource plays for its clip's length; the mixer keeps its values.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        [SerializeField] float m_Length;

        public float length { get { return m_Length; } internal set { m_Length = value; } }

        public bool UnloadAudioData() { return true; }

        // Unity's way to make a clip in code: its length is lengthSamples / frequency seconds.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, m_Length = (float)lengthSamples / frequency };
        }
    }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] AudioMixerGroup m_Output;
        bool m_Playing, m_Paused;
        float m_Time;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public AudioMixerGroup outputAudioMixerGroup { get { return m_Output; } set { m_Output = value; } }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float panStereo { get; set; }
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool isPlaying { get { return m_Playing && !m_Paused; } }

        // A clip of length 0 ends at once unless it loops.
        public void Play()
        {
            m_Time = 0f;
            m_Paused = false;
            m_Playing = m_Clip != null && (m_Clip.length > 0f || loop);
        }

        public void Stop() { m_Playing = false; m_Paused = false; }
        public void Pause() { m_Paused = true; }
        public void UnPause() { m_Paused = false; }

        // Audio runs on real time, regardless of Time.timeScale.
        void Update()
        {
            if (!isPlaying) return;
            m_Time += Time.unscaledDeltaTime;
            float length = m_Clip != null ? m_Clip.length : 0f;
            if (m_Time < length) return;
            if (loop) m_Time = length > 0f ? m_Time % length : 0f;
            else m_Playing = false;
        }

        void OnDisable() { Stop(); }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, AudioMixerGroup> m_Groups = new Dictionary<string, AudioMixerGroup>();
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        // Every path names a group here, made when first asked for.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (!m_Groups.TryGetValue(subPath, out AudioMixerGroup g)) m_Groups[subPath] = g = new AudioMixerGroup { name = subPath };
            return new[] { g };
        }

        public bool SetFloat(string name, float value) { m_Floats[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return m_Floats.TryGetValue(name, out value); }
    }
}
