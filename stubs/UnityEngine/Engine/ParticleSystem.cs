// Stand-in for Unity's ParticleSystem (UnityEngine): its main module holds values, Play and Stop keep the playing state, no particles.
using System;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		float m_duration = 5f;
		bool m_playing;

		public struct MainModule
		{
			readonly ParticleSystem m_system;
			internal MainModule(ParticleSystem system) { m_system = system; }

			public float duration { get { return m_system.m_duration; } set { m_system.m_duration = value; } }
		}

		public MainModule main { get { return new MainModule(this); } }

		public void Play() { Play(true); }
		public void Play(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p.m_playing = true; }
		public void Stop() { Stop(true); }
		internal void Stop(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p.m_playing = false; }

		ParticleSystem[] Systems(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }
	}
}
