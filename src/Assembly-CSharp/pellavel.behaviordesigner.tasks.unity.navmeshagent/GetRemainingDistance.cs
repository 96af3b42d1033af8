/*
 * Writes how far an agent still has to travel into a shared float. If the agent has a computed
 * path, the agent's own remaining path length is used. Without a path it falls back to the
 * straight-line distance to a given point. The agent is looked up once, at wake-up.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityEngine.AI;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace pellavel.behaviordesigner.tasks.unity.navmeshagent {
	[TaskCategory("2 Zombie/Unity/NavMeshAgent")]
	[TaskDescription("Checks if the agent has path.")]
	public class GetRemainingDistance : Action {
		
		[Tooltip("The GameObject that the task operates on. If null the task GameObject is used.")]
		[SerializeField]
		private SharedGameObject _GameObject;
		
		[SerializeField]
		private SharedVector3 _DestinationPoint;

		[SharedRequired]
		[SerializeField]
		private SharedFloat _RemainingDistance;
		
		
		public override void OnAwake() {
			// The agent is resolved only here. If the object has no NavMeshAgent, every update
			// logs a warning and fails.
			m_navMeshAgent = GetDefaultGameObject(_GameObject.Value).GetComponent<NavMeshAgent>();
		}
		
		public override TaskStatus OnUpdate() {
			if (m_navMeshAgent == null) {
				Debug.LogWarning("NavMeshAgent is null");
				return TaskStatus.Failure;
			}

			if (m_navMeshAgent.hasPath) {
				_RemainingDistance.Value = m_navMeshAgent.remainingDistance;
			}
			else {
				// This straight-line fallback ignores obstacles: an agent at the origin with the
				// point at (3, 0, 4) stores 5.
				_RemainingDistance.Value = Vector3.Distance(_DestinationPoint.Value, m_navMeshAgent.transform.position);
			}
			
			return TaskStatus.Success;
		}
		
		public override void OnReset() {
			m_navMeshAgent = null;
			_GameObject = null;
			_DestinationPoint = null;
			_RemainingDistance = null;
		}
		
		private NavMeshAgent m_navMeshAgent;
	}
}
