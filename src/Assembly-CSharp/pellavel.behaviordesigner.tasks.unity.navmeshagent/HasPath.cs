/*
 * A condition that succeeds while the target object's NavMeshAgent holds a path. The object is
 * resolved on every start. The agent component is fetched again only when the object differs from
 * the previous one.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityEngine.AI;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace pellavel.behaviordesigner.tasks.unity.navmeshagent {
	[TaskCategory("2 Zombie/Unity/NavMeshAgent")]
	[TaskDescription("Checks if the agent has path.")]
	public class HasPath : Conditional {
		
		[Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
		[SerializeField]
		private SharedGameObject _GameObject;
		
		
		public override void OnStart() {
			var go = GetDefaultGameObject(_GameObject.Value);
			// Caching by object means repeat starts against the same object skip GetComponent.
			if (go != m_gameObject) {
				m_navMeshAgent = go.GetComponent<NavMeshAgent>();
				m_gameObject = go;
			}
		}
		
		public override TaskStatus OnUpdate() {
			if (m_navMeshAgent == null) {
				Debug.LogWarning("NavMeshAgent is null");
				return TaskStatus.Failure;
			}
			
			// A missing path fails the condition without logging anything, unlike a missing agent.
			if (!m_navMeshAgent.hasPath) {
				return TaskStatus.Failure;
			}
			
			return TaskStatus.Success;
		}
		
		public override void OnReset() {
			_GameObject = null;
		}
		
		private NavMeshAgent m_navMeshAgent;
		private GameObject m_gameObject;
	}
}
