using UnityEngine;

namespace pellavel.unity
{
	public static class PhysicsHelper
	{
		// a kinematic body can't keep a continuous collision mode: it goes discrete while kinematic and gets notKinematicMode back after
		public static void SetKinematic(bool kinematic, CollisionDetectionMode notKinematicMode, Rigidbody rigidbody)
		{
			if (!rigidbody)
				return;
			if (kinematic)
			{
				rigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
				rigidbody.isKinematic = true;
			}
			else
			{
				rigidbody.isKinematic = false;
				rigidbody.collisionDetectionMode = notKinematicMode;
			}
		}
	}
}
