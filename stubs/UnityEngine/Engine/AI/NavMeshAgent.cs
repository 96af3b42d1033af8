// Stand-in for Unity's NavMeshAgent, NavMeshObstacle and ObstacleAvoidanceType (UnityEngine.AI): the agent moves along its straight path at its speed each frame.
using System;

namespace UnityEngine.AI
{
	public enum ObstacleAvoidanceType { NoObstacleAvoidance, LowQualityObstacleAvoidance, MedQualityObstacleAvoidance, GoodQualityObstacleAvoidance, HighQualityObstacleAvoidance }

	/// <summary>
	/// An empty component: it blocks and carves nothing, unlike Unity's obstacle, which agents
	/// avoid.
	/// </summary>
	public class NavMeshObstacle : Behaviour { }

	// A MonoBehaviour here so that the frame loop sends it Update, its per-frame step.
	public class NavMeshAgent : MonoBehaviour
	{
		const float WarpDistance = 2f;

		Vector3[] m_corners = new Vector3[0];
		int m_next;
		Vector3 m_position;
		bool m_placed;

		public float speed { get; set; } = 3.5f;
		public float angularSpeed { get; set; } = 120f;
		public float radius { get; set; } = 0.5f;
		public int areaMask { get; set; } = NavMesh.AllAreas;
		public int avoidancePriority { get; set; } = 50;
		public ObstacleAvoidanceType obstacleAvoidanceType { get; set; } = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
		public bool updatePosition { get; set; } = true;
		public bool updateRotation { get; set; } = true;
		public bool isStopped { get; set; }
		internal Vector3 velocity { get; set; }

		/// <summary>
		/// Paths here are computed at once inside SetDestination, so it is never pending; Unity can
		/// spread the search over frames.
		/// </summary>
		public bool pathPending { get { return false; } }
		public bool hasPath { get { return m_corners.Length > 0; } }
		public Vector3 destination
		{
			get { return hasPath ? m_corners[m_corners.Length - 1] : position; }
			set { SetDestination(value); }
		}
		public NavMeshPath path
		{
			get { return new NavMeshPath { m_corners = (Vector3[])m_corners.Clone(), status = hasPath ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid }; }
			set { SetPath(value); }
		}
		public Vector3 nextPosition
		{
			get { return position; }
			set { m_position = value; m_placed = true; }
		}

		public float remainingDistance
		{
			get
			{
				if (!hasPath) return 0f;
				float d = 0f;
				Vector3 p = position;
				for (int i = m_next; i < m_corners.Length; i++) { d += (m_corners[i] - p).magnitude; p = m_corners[i]; }
				return d;
			}
		}

		public Vector3 desiredVelocity
		{
			get
			{
				if (!hasPath || isStopped || m_next >= m_corners.Length) return Vector3.zero;
				Vector3 d = m_corners[m_next] - position;
				return d.sqrMagnitude < 1e-8f ? Vector3.zero : d.normalized * speed;
			}
		}

		Vector3 position
		{
			get
			{
				if (!m_placed || updatePosition) { m_position = transform.position; m_placed = true; }
				return m_position;
			}
		}

		public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
		{
			return NavMesh.CalculatePath(position, targetPosition, areaMask, path);
		}

		public bool SetDestination(Vector3 target)
		{
			var p = new NavMeshPath();
			return CalculatePath(target, p) && SetPath(p);
		}

		public bool SetPath(NavMeshPath path)
		{
			if (path == null || path.status == NavMeshPathStatus.PathInvalid || path.m_corners.Length == 0) { ResetPath(); return false; }
			m_corners = (Vector3[])path.m_corners.Clone();
			m_next = m_corners.Length > 1 ? 1 : 0;
			return true;
		}

		public void ResetPath() { m_corners = new Vector3[0]; m_next = 0; }

		public bool Warp(Vector3 newPosition)
		{
			ResetPath();
			if (!NavMesh.SamplePosition(newPosition, out NavMeshHit hit, WarpDistance, areaMask)) return false;
			Place(hit.position);
			return true;
		}

		public void Move(Vector3 offset) { Place(position + offset); }

		void Place(Vector3 p)
		{
			m_position = p;
			m_placed = true;
			if (updatePosition) transform.position = p;
		}

		/// <summary>
		/// Moves at full speed from the first frame with no acceleration or avoidance and turns
		/// instantly to face the move, where Unity's agent accelerates and turns at angularSpeed.
		/// </summary>
		void Update()
		{
			velocity = Vector3.zero;
			if (!hasPath || isStopped) return;
			Vector3 start = position, p = start;
			float left = speed * Time.deltaTime;
			while (left > 0f && m_next < m_corners.Length)
			{
				Vector3 d = m_corners[m_next] - p;
				float len = d.magnitude;
				if (len <= left) { p = m_corners[m_next]; left -= len; if (m_next < m_corners.Length - 1) m_next++; else break; }
				else { p += d * (left / len); left = 0f; }
			}
			if (Time.deltaTime > 0f) velocity = (p - start) / Time.deltaTime;
			Vector3 flat = new Vector3(p.x - start.x, 0f, p.z - start.z);
			Place(p);
			if (updateRotation && flat.sqrMagnitude > 1e-8f) transform.rotation = Quaternion.LookRotation(flat);
		}
	}
}
