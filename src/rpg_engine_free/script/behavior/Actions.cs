/*
 * Invokes a serialized UnityEvent whenever DoActions is called, and once in Awake when _DoOnAwake
 * is set.
 */
using UnityEngine;

namespace rpg
{
	public class Actions : MonoBehaviour
	{
		[SerializeField]
		private UnityEngine.Events.UnityEvent _Actions;

		[SerializeField]
		private bool _DoOnAwake;
		
		void Awake()
		{
			if ( _DoOnAwake )
			{
				_Actions.Invoke();
			}
		}

		public void DoActions()
		{
			_Actions.Invoke();
		}
	}
}
