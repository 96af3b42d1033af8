/*
 * A shared variable for a list of strings, used by the trigger tasks for layer names. A plain list
 * converts to it implicitly.
 */
using BehaviorDesigner.Runtime;

using System.Collections.Generic;

namespace pellavel.behaviordesigner {
	
	[System.Serializable]
	public class SharedStringList : SharedVariable<List<string>> {
		public static implicit operator SharedStringList(List<string> value) { return new SharedStringList { mValue = value }; }
	}
	
}
