/*
 * Keeps a Rewired standalone input module alive across scene loads. Code can route it to one input
 * player's ID, clear it with null, and switch mouse and touch input.
 */
using UnityEngine;
using Rewired.UI;
using Rewired.Integration.UnityUI;


namespace rpg
{


	public class InputModule_Rewired : MonoBehaviour
	{
		[SerializeField] RewiredStandaloneInputModule _InputModule;

		public bool allowMouseInput { set { _InputModule.allowMouseInput = value; } }
		public bool allowTouchInput { set { _InputModule.allowTouchInput = value; } }

		void Awake()
		{
			GameObject.DontDestroyOnLoad( gameObject );
		}

		public void SetInputActions( IInputActions actions )
		{
			_InputModule.RewiredPlayerIds = actions != null ? new int[] { actions.systemID } : null;
		}

		public void ClearInputState()
		{

		}
	}


}
