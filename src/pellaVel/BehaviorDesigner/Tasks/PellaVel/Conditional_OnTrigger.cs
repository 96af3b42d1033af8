/*
 * A condition that succeeds after an object on an accepted layer enters or leaves a trigger
 * reported by the operated object's TriggerActions component. When the operated object changes,
 * handlers are attached to that component's enter and exit events according to the switches. The
 * handlers raise flags that OnUpdate reads and OnEnd clears. Both handlers are detached when the
 * behavior completes.
 */
namespace pellavel.behaviordesigner.tasks.unity.pellavel
{
    using BehaviorDesigner.Runtime;
    using BehaviorDesigner.Runtime.Tasks;

    using UnityEngine;
    using global::pellavel.unity;
    using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
    using System.Collections.Generic;
    using System;

    [TaskDescription("Returns success when an object enters the trigger or exit trigger.")]
    [TaskCategory("2 Zombie/Unity/PellaVel")]
	public class TriggerActions_OnTrigger : Conditional_OperatedObject {

    	[SerializeField]
    	private SharedBool _DetectEnter;
    	
    	[SerializeField]
    	private SharedBool _DetectExit;
    	
    	[SerializeField]
    	private SharedStringList _Layers;

		public override void OnAwake() {

			// The switches are read at the moment the operated object changes, so which events get
			// hooked depends on their values then.
			onOperatedObjectUpdated += () => {

				m_triggerActions = operatedObject.GetComponent<TriggerActions>();
				if (m_triggerActions) {
					
					if (_DetectEnter.Value) {
						m_triggerActions.onEnterActions += _OnTriggerEnter;
					}
					
					if (_DetectExit.Value) {
						m_triggerActions.onExitActions += _OnTriggerExit;
					}
				}
			};
			
			// The layers are filled before base.OnAwake, so they are ready if an operated-object
			// update fires during the base wake-up.
			if (_Layers.Value != null) {
				foreach (var layer in _Layers.Value) {
					m_layers.Add(LayerMask.NameToLayer(layer));
				}
			}
			base.OnAwake ();
		}
		
		public override void OnBehaviorComplete() {
			if (m_triggerActions) {
				// Removing a handler that was never added leaves a C# event unchanged, so both
				// handlers can be removed whatever the switches say.
				m_triggerActions.onEnterActions -= _OnTriggerEnter;
				m_triggerActions.onExitActions -= _OnTriggerExit;
			}
		}
		
		public override TaskStatus OnUpdate() {
			
			if (m_enteredTrigger && _DetectEnter.Value) {
				return TaskStatus.Success;
			} else if (m_exitedTrigger && _DetectExit.Value) {
				return TaskStatus.Success;
			}

			return TaskStatus.Failure;
		}

		public override void OnEnd() {
			m_enteredTrigger = false;
			m_exitedTrigger = false;
		}
		
		private void _OnTriggerEnter(Collider c) {

			// The switch is checked again because its value may have changed since the handler was
			// attached.
			if (_DetectEnter.Value) {
				if (m_layers.Count == 0 || m_layers.Contains(c.gameObject.layer)) {
					m_enteredTrigger = true;
				}
			}
		}

    	private void _OnTriggerExit(Collider c) {
			
			if (_DetectExit.Value) {
				if (m_layers.Count == 0 || m_layers.Contains(c.gameObject.layer)) {
					m_exitedTrigger = true;
				}
			}
		}
    	
		public override void OnReset() {
			m_layers.Clear();

			m_enteredTrigger = false;
			m_exitedTrigger = false;
			m_triggerActions = null;

			// Only the two switches are cleared here. _Layers keeps its value, but its indices are
			// cleared above and rebuilt only at the next wake-up.
			_DetectEnter = null;
			_DetectExit = null;
		}
		
		private List<int> m_layers = new List<int>();

		private bool m_enteredTrigger;
		private bool m_exitedTrigger;

		private TriggerActions m_triggerActions;
	}
}
