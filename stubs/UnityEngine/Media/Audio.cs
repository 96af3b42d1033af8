// Stand-in for Unity's AudioSource, AudioClip and AudioListener (UnityEngine): play state and playback time kept, no sound.
using UnityEngine.Audio;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; set; }

		public AudioClip() { }
	}

	public class AudioListener : Behaviour { }

	public class AudioSource : Behaviour
	{
		bool m_playing, m_paused;
		float m_startClock, m_pausedAt;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		internal float pitch { get; set; } = 1;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public int priority { get; set; } = 128;
		public AudioMixerGroup outputAudioMixerGroup { get; set; }

		static float Clock => Time.realtimeSinceStartup;
		float ClipLength => clip ? clip.length : 0;

		float Elapsed => m_paused ? m_pausedAt : (Clock - m_startClock) * Mathf.Abs(pitch);

		// Playback position in seconds: advances from Play at the clip's pitch, wrapping when looped.
		public float time
		{
			get
			{
				if (!m_playing && !m_paused)
					return 0;
				float t = Elapsed, len = ClipLength;
				if (loop && len > 0)
					return t % len;
				return Mathf.Min(t, len);
			}
		}

		public bool isPlaying
		{
			get
			{
				if (!m_playing || !clip)
					return false;
				if (!loop && Elapsed >= ClipLength)
					m_playing = false;
				return m_playing;
			}
		}

		public void Play()
		{
			m_playing = clip;
			m_paused = false;
			m_startClock = Clock;
		}

		public void Stop()
		{
			m_playing = false;
			m_paused = false;
		}

		public void PlayOneShot(AudioClip clip) { }
	}
}
