/*
 * Resolves the GameObject that a Behavior Designer action works on, and raises
 * onOperatedObjectUpdated whenever that object changes. A non-shared _GameObject is resolved once
 * in OnAwake through UpdateOperatedObject. A shared one is re-read on every OnStart, because its
 * value can change between runs.
 */
namespace pellavel.behaviordesigner.tasks.unity
{
    using BehaviorDesigner.Runtime;
    using BehaviorDesigner.Runtime.Tasks;
    using UnityEngine;
    using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

    [TaskCategory("2 Zombie")]
	public class Action_OperatedObject : global::BehaviorDesigner.Runtime.Tasks.Action {
	
		[Tooltip("The GameObject that the task operates on. If it is not a shared variable and equals null the task GameObject is used.")]
		[SerializeField]
		private SharedGameObject _GameObject;
		
		protected GameObject operatedObject { get; private set; }
		
		protected event System.Action onOperatedObjectUpdated;
		
		
		private bool m_shared;
		
		
		public override void OnAwake() {
			m_shared = _GameObject.IsShared;
			if (!m_shared) UpdateOperatedObject(_GameObject.Value);
		}
		
		public override void OnStart() {
			// The shared path assigns the raw value without GetDefaultGameObject, so a null shared
			// value stays null here.
			if (m_shared && operatedObject != _GameObject.Value) {
				operatedObject = _GameObject.Value;
				if (onOperatedObjectUpdated != null) onOperatedObjectUpdated();
			}
		}
		
		protected bool UpdateOperatedObject(GameObject newGameObject) {
			newGameObject = GetDefaultGameObject(newGameObject);
			if (operatedObject == newGameObject) return false;
			operatedObject = newGameObject;
			if (onOperatedObjectUpdated != null) onOperatedObjectUpdated();
			return true;
		}
		
		public override void OnReset() {
			_GameObject = null;
		}
	}
}
