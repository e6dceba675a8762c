// Stand-in for the engine (UnityEngine): particle system that holds its settings and particles (nothing is emitted or drawn), for running the game's scripts off the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 velocity;
        }

        private Particle[] particles = new Particle[0];
        private int count;

        public bool enableEmission = true;
        public Color startColor = Color.white;

        // Seconds simulated by Simulate since the last restart.
        public float time { get; set; }

        public int particleCount { get { return count; } }

        public void Play() { }

        // Copies up to particles.Length held particles; returns how many were copied.
        public int GetParticles(Particle[] destination)
        {
            if (destination == null)
            {
                return 0;
            }
            int n = Math.Min(destination.Length, count);
            Array.Copy(particles, destination, n);
            return n;
        }

        public void SetParticles(Particle[] source, int size)
        {
            int n = source == null ? 0 : Math.Max(0, Math.Min(size, source.Length));
            particles = new Particle[n];
            if (n > 0)
            {
                Array.Copy(source, particles, n);
            }
            count = n;
        }

        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                ps.time = restart ? t : ps.time + t;
            }
        }

        // This system, and with children every system below it too.
        private List<ParticleSystem> Targets(bool withChildren)
        {
            List<ParticleSystem> list = new List<ParticleSystem> { this };
            if (withChildren)
            {
                foreach (ParticleSystem ps in gameObject.GetComponentsInChildren<ParticleSystem>(true))
                {
                    if (!ReferenceEquals(ps, this))
                    {
                        list.Add(ps);
                    }
                }
            }
            return list;
        }
    }
}
