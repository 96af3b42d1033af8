/*
 * Reads the navigation-mesh area mask at the operated object's position into a shared int. The
 * transform is cached each time the operated object changes, and each update samples the mesh at
 * that point.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityEngine.AI;

namespace pellavel.behaviordesigner.tasks.unity.navmesh {
	[TaskCategory("2 Zombie/Unity/NavMesh")]
	public class GetAreasAtPoint : Action_OperatedObject {

		[SerializeField]
		private SharedInt _StoreAreaMask;
		
		
		public override void OnAwake() {

			// Keeps the cached transform in step with the operated object. Until this handler
			// runs, the transform stays null and the task fails.
			onOperatedObjectUpdated += () => {
				m_transform = operatedObject.transform;
			};
			
			base.OnAwake ();
		}
		
		public override TaskStatus OnUpdate() {
			
			if (m_transform == null) {
				return TaskStatus.Failure;
			}

			NavMeshHit hit;
			// A mesh point counts only if it lies within 0.1 units; otherwise the task fails and
			// the stored mask keeps its old value. On success the mask has the bit of the sampled
			// area set, so area 3 gives 8.
			if (!NavMesh.SamplePosition(m_transform.position, out hit, 0.1f, NavMesh.AllAreas)) {
				return TaskStatus.Failure;
			}

			_StoreAreaMask.Value = hit.mask;
			return TaskStatus.Success;
		}
		
		public override void OnReset() {
			_StoreAreaMask = 0;
			m_transform = null;

			base.OnReset ();
		}
		
		private Transform m_transform;
	}
}
