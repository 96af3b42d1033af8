using System;
using UnityEngine.Events;

namespace rpg.gameobject
{
	// Actions set up in the editor, run when the object is interacted with.
	[Serializable]
	public class Events : UnityEvent
	{
	}
}
