// Stand-in for Behavior Designer's forwarding of trigger messages (BehaviorDesigner.Runtime): a running Behavior hands them to every task of its tree,
// which keeps what it saw until its next update.
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks {
	public abstract partial class Task {
		public virtual void OnTriggerEnter(Collider other) { }
		public virtual void OnTriggerExit(Collider other) { }
	}
}

namespace BehaviorDesigner.Runtime {
	public abstract partial class Behavior {
		private void OnTriggerEnter(Collider other) {
			if (m_running && !m_paused) m_root.ForEach(t => t.OnTriggerEnter(other));
		}

		private void OnTriggerExit(Collider other) {
			if (m_running && !m_paused) m_root.ForEach(t => t.OnTriggerExit(other));
		}
	}
}
