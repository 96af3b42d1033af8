/*
 * Maps a BehaviourType value to the component type it stands for, using the enum's integer value
 * as an index into a fixed table.
 */
using UnityEngine.AI;
using UnityEngine;
using System;

namespace pellavel.behaviordesigner.unity {

	public static class Common {

		/// <summary>
		/// Order matters: entry i answers the enum value whose integer is i.
		/// </summary>
		private static readonly Type[] BEHAVIOUR_TYPES = new Type[] {
			null,                // GameObject
			typeof(NavMeshAgent),
			typeof(Renderer),    // or MeshRenderer
			typeof(NavMeshObstacle),
			typeof(Collider),    // or BoxCollider, SphereCollider, CharacterController, Capsule...
		};

		public static Type GetBehaviourType(BehaviourType type) {
			int i = (int)type;
			// Out-of-range values return null, the same as slot 0, so callers cannot tell the two
			// cases apart from the result.
			if (i < 0 || i >= BEHAVIOUR_TYPES.Length) return null;
			return BEHAVIOUR_TYPES[i];
		}

	}

}
