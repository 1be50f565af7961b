// Stand-in for Unity's ParticleSystem: nothing is simulated; it keeps its time and start size.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant { get; set; }

            public MinMaxCurve(float constant) { this.constant = constant; }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        // Like Unity's, a view onto its ParticleSystem: setting through a copy changes the system.
        public struct MainModule
        {
            readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve startSize { get { return m_System.m_StartSize; } set { m_System.m_StartSize = value; } }
        }

        [SerializeField] MinMaxCurve m_StartSize = new MinMaxCurve(1f);

        public MainModule main { get { return new MainModule(this); } }
        public float time { get; set; }

        public void Play() { }
        public void Stop() { }
        public void Simulate(float t, bool withChildren, bool restart) { time = restart ? t : time + t; }
    }
}
