/*
 * Spawned effect that destroys itself once its gameplay is set. The delay is _DestroyDelay or,
 * when that is zero or less, the longest of its particle durations, auto-playing animation clips
 * and play-on-awake audio clips, with 1 second as the fallback. Before that, it localizes its
 * hierarchy and hands UI-layer RectTransforms to the gameplay's world UI, and it destroys those
 * objects along with itself.
 */
using UnityEngine;
using System.Collections.Generic;

namespace rpg
{
	public class AutoEffectRPG : GameplayObject
	{
		public float _DestroyDelay;
		public bool _IgnoreRotation = true;
		
		List< GameObject > m_uiObjects = new List< GameObject >();

		protected override void OnSetGameplay()
		{
			float delay = _DestroyDelay;
			
			if (delay <= 0)
			{
				foreach (ParticleSystem particle in gameObject.GetComponentsInChildren< ParticleSystem >())
				{
					UpdateDelay(particle.main.duration, ref delay);
				}
				
				foreach (Animation anim in gameObject.GetComponentsInChildren< Animation >())
				{
					if (anim.playAutomatically && anim.clip)
						UpdateDelay(anim.clip.length, ref delay);
				}
				
				foreach (AudioSource audio in GetComponentsInChildren< AudioSource >())
				{
					// The mixer group is assigned only on this path, when no fixed delay is given.
					audio.outputAudioMixerGroup = Sound.soundsGroup;

					if (audio.playOnAwake)
						UpdateDelay(audio.clip.length, ref delay);
				}
				
				if (delay <= 0)
					delay = 1;
			}
			
			ProcessUI(transform);
			
			Destroy(gameObject, delay);
		}

		protected override void OnDestroy()
		{
			foreach (GameObject go in m_uiObjects)
			{
				Destroy(go);
			}

			base.OnDestroy();
		}

		/// <summary>
		/// Recurses through non-UI children; a UI child accepted by InitWorldUI is recorded and not
		/// descended into. Walking from the last child keeps the remaining indices valid if a child
		/// is moved out during the loop.
		/// </summary>
		private void ProcessUI(Transform t)
		{
			Localization.LocalizeUI(t.gameObject);
			
			int uiLayer = Layers.ui;
			
			for (int i = t.childCount - 1; i >= 0; --i)
			{
				Transform child = t.GetChild(i);
				GameObject childGO = child.gameObject;
				if (childGO.layer != uiLayer)
				{
					ProcessUI(child);
					continue;
				}
				
				RectTransform rect = childGO.GetComponent< RectTransform >();
				
				if (rect)
				{
					rect.forward = Vector3.forward;
					
					if (gameplay.InitWorldUI(rect))
					{
						m_uiObjects.Add(childGO);
						continue;
					}
				}

				ProcessUI(child);
			}
		}
		
		/// <summary>
		/// Keeps the maximum: durations of 2 and 3.5 give a delay of 3.5.
		/// </summary>
		private void UpdateDelay(float newDelay, ref float delay)
		{
			if (delay < newDelay)
				delay = newDelay;
		}

		public static AutoEffectRPG Create(AutoEffectRPG autoEffect, Transform transform)
		{
			if (!autoEffect || !transform)
				return null;
			
			return Create(autoEffect, transform.position, transform.rotation);
		}
		
		/// <summary>
		/// With _IgnoreRotation set, the spawn uses the identity rotation and takes only the
		/// position.
		/// </summary>
		public static AutoEffectRPG Create(AutoEffectRPG autoEffect, Vector3 pos, Quaternion rot)
		{
			if (!autoEffect)
				return null;
			
			return MonoBehaviour.Instantiate< AutoEffectRPG >(
				autoEffect, pos, autoEffect._IgnoreRotation ? Quaternion.identity : rot);
		}
	}	
}
