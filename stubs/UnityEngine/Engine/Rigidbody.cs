// Stand-in for Unity's Rigidbody, ForceMode, RigidbodyConstraints, CollisionDetectionMode and FixedJoint (UnityEngine): values held, forces change the velocity at once; a body
// that isn't kinematic moves by its velocity each fixed step (no gravity, no collisions), and a joint's connected body keeps its place to it.
using System;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

	public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezePosition = 14,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezeRotation = 112,
		FreezeAll = 126
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		internal float mass { get; set; } = 1f;
		public bool isKinematic { get; set; }
		public bool detectCollisions { get; set; } = true;
		public RigidbodyConstraints constraints { get; set; }
		public CollisionDetectionMode collisionDetectionMode { get; set; }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }

		/// <summary>
		/// Position constraints are not applied, so a body frozen on an axis still moves along it,
		/// unlike in Unity. Angular velocity never turns a body.
		/// </summary>
		internal static void Move(float dt)
		{
			foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
				if (!body.isKinematic && body.velocity != Vector3.zero) body.transform.position += body.velocity * dt;
			foreach (Joint joint in Object.FindObjectsOfType<Joint>())
				if (joint.connectedBody) joint.connectedBody.transform.position = joint.transform.position + joint.m_offset;
		}

		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (isKinematic) return;
			switch (mode)
			{
				case ForceMode.Force: velocity += force * (Time.fixedDeltaTime / mass); break;
				case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
				case ForceMode.Impulse: velocity += force / mass; break;
				case ForceMode.VelocityChange: velocity += force; break;
			}
		}
	}

	public class Joint : Component
	{
		Rigidbody m_connectedBody;
		internal Vector3 m_offset;

		public Rigidbody connectedBody
		{
			get { return m_connectedBody; }
			set
			{
				m_connectedBody = value;
				if (value) m_offset = value.transform.position - transform.position;
			}
		}
		public bool enableCollision { get; set; }
		public bool enablePreprocessing { get; set; } = true;
	}

	public class FixedJoint : Joint { }
}
