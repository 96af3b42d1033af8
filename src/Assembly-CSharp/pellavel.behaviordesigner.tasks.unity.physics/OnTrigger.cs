/*
 * A condition that succeeds after an object on an accepted layer enters or leaves this object's
 * trigger, depending on which switches are on. The trigger callbacks only raise flags. OnUpdate
 * decides success from the flags and the switches, and OnEnd lowers both flags.
 */
namespace pellavel.behaviordesigner.tasks.unity.physics
{
    using BehaviorDesigner.Runtime;
    using BehaviorDesigner.Runtime.Tasks;
    using UnityEngine;
    using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
    using System.Collections.Generic;

    [TaskDescription("Returns success when an object enters the trigger or exit trigger.")]
    [TaskCategory("2 Zombie/Unity/Physics")]
	public class OnTrigger : Conditional {

    	[SerializeField]
    	private SharedBool _DetectEnter;
    	
    	[SerializeField]
    	private SharedBool _DetectExit;
    	
    	[SerializeField]
    	private SharedStringList _Layers;
    	

		public override void OnAwake() {
			if (_Layers.Value != null) {
				foreach (var layer in _Layers.Value) {
					// An empty list accepts all layers. An unknown name maps to -1 and matches
					// nothing.
					m_layers.Add(LayerMask.NameToLayer(layer));
				}
			}
		}
		
		public override TaskStatus OnUpdate() {
			
			// The flags are set whatever the switches say. With only exit detection on, an enter
			// is ignored and the task fails until the object leaves.
			if (m_enteredTrigger && _DetectEnter.Value) {
				return TaskStatus.Success;
			} else if (m_exitedTrigger && _DetectExit.Value) {
				return TaskStatus.Success;
			}
			
			return TaskStatus.Failure;
		}
		
		public override void OnEnd() {
			// Without this reset, a single past event would make every later run succeed at once.
			m_enteredTrigger = false;
			m_exitedTrigger = false;
		}
		
		public override void OnTriggerEnter(Collider c) {
			if (m_layers.Count == 0 || m_layers.Contains(c.gameObject.layer)) {
				m_enteredTrigger = true;
			}
		}
		
		public override void OnTriggerExit(Collider c) {
			if (m_layers.Count == 0 || m_layers.Contains(c.gameObject.layer)) {
				m_exitedTrigger = true;
			}
		}
		
		public override void OnReset() {
			m_layers.Clear();
			
			m_enteredTrigger = false;
			m_exitedTrigger = false;

			_DetectEnter = null;
			_DetectExit = null;
		}
		
		private List<int> m_layers = new List<int>();

		private bool m_enteredTrigger;
		private bool m_exitedTrigger;
	}
}
