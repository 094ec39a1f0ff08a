// The engine stand-in: ParticleSystem, kept as data (emission on/off, particles emitted).
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		bool m_EmissionEnabled = true;

		/// <summary>How many particles were asked for with Emit.</summary>
		public int emittedCount { get; private set; }

		public void Play() { }
		public void Simulate(float t) { }
		public void Emit(int count) { emittedCount += count; }

		public EmissionModule emission { get { return new EmissionModule(this); } }

		/// <summary>A view of the system's emission: setting enabled on a copy changes the system.</summary>
		public struct EmissionModule
		{
			readonly ParticleSystem m_System;

			internal EmissionModule(ParticleSystem system) { m_System = system; }

			public bool enabled
			{
				get { return m_System.m_EmissionEnabled; }
				set { m_System.m_EmissionEnabled = value; }
			}
		}
	}
}
