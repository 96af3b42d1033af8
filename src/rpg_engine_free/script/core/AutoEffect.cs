/*
 * Sends every child audio source to a shared mixer group and destroys its object after a delay.
 * The delay is _DestroyDelay, or, when that is zero or less, the longest of the child particle
 * durations, the auto-playing animation clips and the play-on-awake audio clips, with one second
 * as the fallback. Awake works out the delay and Start schedules the destruction. The static
 * Create overloads instantiate a prefab at a point, dropping the rotation when _IgnoreRotation is
 * set, and can keep the copy under a parent.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace rpg
{
	// An effect (particles, animations, sounds) that removes its object once all of it has played.
	public class AutoEffect : MonoBehaviour
	{
		public float _DestroyDelay;
		public bool _IgnoreRotation = true;

		public static AudioMixerGroup audioMixerGroup { get; set; }

		float m_destroyDelay;

		public float destroyDelay { get { return m_destroyDelay; } }

		void Awake()
		{
			float delay = _DestroyDelay;
			AudioSource[] audios = GetComponentsInChildren< AudioSource >();

			foreach (AudioSource audio in audios)
			{
				// The group is read in Awake, so audioMixerGroup must be set before the effect is
				// instantiated to apply to it.
				audio.outputAudioMixerGroup = audioMixerGroup;
			}

			if (delay <= 0)
			{
				foreach (ParticleSystem particle in GetComponentsInChildren< ParticleSystem >())
				{
					// Longest wins: particles of 2 s, an animation of 1.5 s and a sound of 3 s
					// give a delay of 3 s.
					UpdateDelay(particle.main.duration, ref delay);
				}

				foreach (Animation anim in GetComponentsInChildren< Animation >())
				{
					if (anim.playAutomatically && anim.clip)
						UpdateDelay(anim.clip.length, ref delay);
				}

				foreach (AudioSource audio in audios)
				{
					if (audio.playOnAwake && audio.clip)
						UpdateDelay(audio.clip.length, ref delay);
				}

				if (delay <= 0)
					delay = 1;
			}

			m_destroyDelay = delay;
		}

		void Start()
		{
			Destroy(gameObject, m_destroyDelay);
		}

		private void UpdateDelay(float newDelay, ref float delay)
		{
			if (delay < newDelay)
				delay = newDelay;
		}

		public static AutoEffect Create(AutoEffect autoEffect, Transform transform)
		{
			if (!autoEffect || !transform)
				return null;

			return Create(autoEffect, transform.position, transform.rotation);
		}

		public static AutoEffect Create(AutoEffect autoEffect, Vector3 pos, Quaternion rot)
		{
			if (!autoEffect)
				return null;

			return MonoBehaviour.Instantiate< AutoEffect >(
				autoEffect, pos, autoEffect._IgnoreRotation ? Quaternion.identity : rot);
		}

		// At the point (or at the parent when there is none), then kept under the parent.
		public static AutoEffect Create(AutoEffect autoEffect, Transform point, Transform parent)
		{
			Transform at = point ? point : parent;
			// When both point and parent are missing, the effect is made at the world origin with
			// no rotation.
			AutoEffect effect = at ? Create(autoEffect, at) : Create(autoEffect, Vector3.zero, Quaternion.identity);
			if (effect && parent)
				effect.transform.SetParent(parent, true);
			return effect;
		}

		public static AutoEffect CreateParented(AutoEffect autoEffect, Transform parent)
		{
			return Create(autoEffect, parent, parent);
		}
	}
}
