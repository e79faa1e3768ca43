// Stand-in for the Unity engine: ParticleSystem. Nothing is emitted or simulated; the particles
// the code sets are kept and handed back.
using System;

namespace UnityEngine
{
  public class ParticleSystem : Component
  {
    public struct Particle
    {
      public Vector3 position;
      public float startLifetime;
    }

    [NonSerialized] private Particle[] m_Particles = new Particle[0];

    /// <summary>Copies the live particles into the array, as many as fit, and returns how many.</summary>
    public int GetParticles(Particle[] particles)
    {
      int count = Math.Min(particles.Length, m_Particles.Length);
      Array.Copy(m_Particles, particles, count);
      return count;
    }

    /// <summary>The first size particles of the array become the live ones.</summary>
    public void SetParticles(Particle[] particles, int size)
    {
      m_Particles = new Particle[size];
      Array.Copy(particles, m_Particles, size);
    }
  }
}
