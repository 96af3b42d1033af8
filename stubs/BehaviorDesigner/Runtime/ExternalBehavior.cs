// Stand-in for Behavior Designer's ExternalBehavior (BehaviorDesigner.Runtime): an asset holding a tree and its variables, built in code
// since the editor's data is not part of the project; each Behavior given it runs its own copy.
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime {
	public class ExternalBehavior : ScriptableObject {
		internal readonly List<SharedVariable> variables = new List<SharedVariable>();

		public Task RootTask { get; set; }

		public void SetVariable(string name, SharedVariable item) {
			variables.RemoveAll(v => v.Name == name);
			item.Name = name;
			item.IsShared = true;
			variables.Add(item);
		}
	}
}
