/*
 * A condition that succeeds once an object on an accepted layer has entered this object's trigger,
 * and that keeps a shared list of the objects inside. Layer names become indices at wake-up.
 * Objects are added to the list on enter and removed on exit. The success flag stays set until the
 * task ends.
 */
namespace pellavel.behaviordesigner.tasks.unity.physics
{
    using BehaviorDesigner.Runtime;
    using BehaviorDesigner.Runtime.Tasks;

    using UnityEngine;

    using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
    using System.Collections.Generic;

    [TaskDescription("Returns success when an object enters the trigger.")]
    [TaskCategory("2 Zombie/Unity/Physics")]
	public class OnEnterTrigger : Conditional {

    	[SerializeField]
    	private SharedStringList _Layers;
    	
		[Tooltip("Current triggers list.")]
		[SharedRequired]
		[SerializeField]
		private SharedGameObjectList _AllTriggers;
    	
    	
		public override void OnAwake() {
			if (_Layers.Value != null) {
				foreach (var layer in _Layers.Value) {
					// An empty filter accepts every layer. An unknown name maps to -1 and matches
					// no object.
					m_layers.Add(LayerMask.NameToLayer(layer));
				}
			}
		}
		
		public override TaskStatus OnUpdate() {
			
			if (!m_enteredTrigger) {
				return TaskStatus.Failure;
			}
			
			return TaskStatus.Success;
		}
		
		public override void OnEnd() {
			// Clearing the flag here means each new run needs a fresh enter before it can succeed.
			m_enteredTrigger = false;
		}
		
		public override void OnTriggerEnter(Collider other) {
			if (m_layers.Count == 0 || m_layers.Contains(other.gameObject.layer)) {
				if (!_AllTriggers.IsNone) {
					// An object that re-enters without exiting is added a second time.
					_AllTriggers.Value.Add(other.gameObject);
				}
				m_enteredTrigger = true;
			}
		}

		public override void OnTriggerExit(Collider c) {

			if (_AllTriggers.IsNone) {
				return;
			}

			var exitedGO = c.gameObject;
			// Exits are not filtered by layer, but an object that was never added gives -1 and is
			// skipped. Each exit removes only one copy.
			var exitedIndex = _AllTriggers.Value.IndexOf(exitedGO);
			
			if (exitedIndex != -1) {
				_AllTriggers.Value.RemoveAt(exitedIndex);
			}
		}
		
		public override void OnReset() {
			m_layers.Clear();
			_AllTriggers = null;
		}
		
		private List<int> m_layers = new List<int>();

		private bool m_enteredTrigger;
	}
}
