/*
 * A condition that succeeds while a TriggerDetector component reports at least one live object on
 * an accepted layer. The component and the layer indices are resolved once, at wake-up. Each
 * update scans the detector's current list, so nothing is latched between updates.
 */
namespace pellavel.behaviordesigner.tasks.unity.pellavel
{
    using BehaviorDesigner.Runtime;
    using BehaviorDesigner.Runtime.Tasks;

    using UnityEngine;

    using global::pellavel.unity;
    using System.Linq;
    using System.Collections.Generic;
    using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

    [TaskDescription("Returns success if any object trigged.")]
    [TaskCategory("2 Zombie/Unity/PellaVel")]
	public class TriggerDetector_OnAnyTrigger : Conditional {

    	[Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
    	[SerializeField]
    	private SharedGameObject _TriggerDetectorObject;
    	
    	[SerializeField]
    	private SharedStringList _Layers;
    	

		public override void OnAwake() {
			
			m_triggerDetector = GetDefaultGameObject (_TriggerDetectorObject.Value).GetComponent<TriggerDetector>();
			
			if (_Layers.Value != null) {
				foreach (var layer in _Layers.Value) {
					m_layers.Add(LayerMask.NameToLayer(layer));
				}
			}
		}
		
		public override TaskStatus OnUpdate() {

			// Unity's overloaded bool test also treats a destroyed component as missing.
			if (!m_triggerDetector) {
				return TaskStatus.Failure;
			}

			// The go check skips null or destroyed entries. A null result converts to false, so
			// only a matching live object gives success.
			if (m_triggerDetector.triggedGameObjects.FirstOrDefault(go => go && (m_layers.Count == 0 || m_layers.Contains(go.layer)))) {
				return TaskStatus.Success;
			}

			return TaskStatus.Failure;
		}
		
		public override void OnReset() {
			m_layers.Clear();
			m_triggerDetector = null;
			_TriggerDetectorObject = null;
		}
		
		private List<int> m_layers = new List<int>();
		
		private TriggerDetector m_triggerDetector;
	}
}
