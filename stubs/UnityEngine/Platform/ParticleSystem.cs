// Stand-in for UnityEngine.ParticleSystem (with its modules, Particle, MinMaxCurve, MinMaxGradient), ParticleSystemRenderer and the particle enums: play state and settings as data, no particles are simulated.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public enum ParticleSystemSimulationSpace { Local = 0, World = 1 }

    public class ParticleSystemRenderer : Renderer { }

    public class ParticleSystem : Component
    {
        // Module settings live on the system; the module structs are views of it, as in Unity.
        int m_MaxParticles = 1000;
        MinMaxCurve m_StartLifetime = new MinMaxCurve(5f);
        MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        ParticleSystemSimulationSpace m_SimulationSpace;
        Sprite m_ShapeSprite;
        MinMaxCurve m_SizeY = new MinMaxCurve(1f);

        public bool isPlaying { get; private set; }
        public float time { get; set; }

        public MainModule main => new MainModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);

        void ForEach(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren) { action(this); return; }
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true)) action(system);
        }

        public void Play() => Play(true);
        public void Play(bool withChildren) => ForEach(withChildren, s => s.isPlaying = true);

        /// <summary>
        /// stopBehavior is ignored: either value ends play at once and rewinds time to zero, where
        /// Unity's StopEmitting lets live particles run out.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) =>
            ForEach(withChildren, s => { s.isPlaying = false; s.time = 0f; });

        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { }

        // Fast-forwards the system by t seconds and leaves it paused, as Unity does.
        public void Simulate(float t, bool withChildren, bool restart) =>
            ForEach(withChildren, s => { s.time = restart ? t : s.time + t; s.isPlaying = false; });

        // No particles are alive in the stand-in.
        public int GetParticles(Particle[] particles) => 0;
        /// <summary>
        /// The particles passed in are dropped, where Unity writes them into the system.
        /// </summary>
        public void SetParticles(Particle[] particles, int size) { }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public float remainingLifetime { get; set; }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            public float constant { get; set; }

            public MinMaxCurve(float constant) { this.constant = constant; }
            // The curve is not kept: nothing evaluates it here.
            public MinMaxCurve(float multiplier, AnimationCurve curve) { constant = 0f; }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public Color color { get; set; }

            public MinMaxGradient(Color color) { this.color = color; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }

            public int maxParticles { get => m_System.m_MaxParticles; set => m_System.m_MaxParticles = value; }
            public MinMaxCurve startLifetime { get => m_System.m_StartLifetime; set => m_System.m_StartLifetime = value; }
            public MinMaxGradient startColor { get => m_System.m_StartColor; set => m_System.m_StartColor = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => m_System.m_SimulationSpace; set => m_System.m_SimulationSpace = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem m_System;
            internal ShapeModule(ParticleSystem system) { m_System = system; }

            public Sprite sprite { get => m_System.m_ShapeSprite; set => m_System.m_ShapeSprite = value; }
        }

        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem m_System;
            internal SizeOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve y { get => m_System.m_SizeY; set => m_System.m_SizeY = value; }
        }
    }
}
