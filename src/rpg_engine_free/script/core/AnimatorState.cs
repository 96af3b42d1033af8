/*
 * Drives Animator states through triggers and tracks whether each requested state has begun.
 * SetState resets all of the animator's triggers, fires the trigger whose hash is the new state,
 * and raises onNewState. GetStateHash returns the requested hash until Update sees the layer-0
 * state's tag hash equal to it, and from then on returns the live tag hash. Update must run
 * regularly for that switch to happen, and it also drops destroyed animators.
 */
using UnityEngine;
using System.Collections.Generic;

namespace rpg
{
	public static class AnimatorState
	{
		private class State
		{
			public GameObject go = null;
			public int stateHash = 0;
			public bool started = false;
			public List< int > allTriggers = new List<int>( 16 );
		}
		private static Dictionary< Animator, State > m_states = new Dictionary<Animator, State >();
		private static List< Animator > m_delete = new List< Animator >();

		public static event System.Action< Animator, int > onNewState;

		public static void SetState(Animator animator, int newStateHash)
		{
			if (!animator)
				return;

			State state;
			if (!m_states.TryGetValue(animator, out state))
			{
				state = new State();

				state.go = animator.gameObject;

				// Trigger hashes are collected once, on the first SetState for this animator.
				foreach (AnimatorControllerParameter param in animator.parameters)
				{
					if (param.type == AnimatorControllerParameterType.Trigger)
					{
						state.allTriggers.Add(param.nameHash);
					}
				}

				m_states[animator] = state;
			}

			// Resetting every trigger first stops a trigger that was set earlier, but not yet
			// consumed, from firing after the new one.
			foreach (int allTrigger in state.allTriggers)
			{
				animator.ResetTrigger(allTrigger);
			}

			state.stateHash = newStateHash;
			state.started = false;

			animator.SetTrigger(newStateHash);

			if (onNewState != null)
				onNewState(animator, newStateHash);
		}

		public static int GetStateHash(Animator animator)
		{
			if (!animator)
				return 0;
			
			State state;
			if (!m_states.TryGetValue(animator, out state))
				return 0;

			if (!state.started)
				return state.stateHash;

			return animator.GetCurrentAnimatorStateInfo( 0 ).tagHash;
		}

		public static void Update()
		{
			m_delete.Clear();

			foreach (KeyValuePair< Animator, State > pair in m_states)
			{
				Animator animator = pair.Key;
				// A destroyed animator tests false but still works as a dictionary key; its
				// removal is deferred because the dictionary can't change while it is being
				// enumerated.
				if (!animator)
				{
					m_delete.Add(animator);
					continue;
				}

				State state = pair.Value;
				// Inactive objects are skipped, so their state stays unstarted until they become
				// active.
				if (!state.started && state.go.activeInHierarchy)
				{
					if (animator.GetCurrentAnimatorStateInfo(0).tagHash == state.stateHash)
					{
						state.started = true;
					}
				}
			}

			foreach (Animator animator in m_delete)
			{
				m_states.Remove(animator);
			}
			m_delete.Clear();
		}

		public static void Clear()
		{
			m_states.Clear();
		}
	}
}
