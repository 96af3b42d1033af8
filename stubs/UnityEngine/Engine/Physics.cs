// Stand-in for Unity's Physics, RaycastHit, QueryTriggerInteraction and Collision (UnityEngine): queries answered from the active colliders' shapes, no simulation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

	public struct RaycastHit
	{
		internal Collider m_Collider;

		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Vector2 textureCoord { get; internal set; }
		public Collider collider { get { return m_Collider; } }
	}

	public class Collision
	{
		internal Collider collider { get; set; }
		public GameObject gameObject { get { return collider ? collider.gameObject : null; } }
	}

	public static class Physics
	{
		internal static bool queriesHitTriggers { get; set; } = true;

		const float Epsilon = 1e-4f;

		/// <summary>
		/// This is always false here, but Unity answers from its layer collision matrix.
		/// </summary>
		public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return false; }

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			return CastAll(Segment(ray.origin, ray.origin), 0f, ray.direction, maxDistance, layerMask, queryTriggerInteraction, false);
		}

		public static bool SphereCast(Ray ray, float radius, float maxDistance, int layerMask)
		{
			return CastAll(Segment(ray.origin, ray.origin), radius, ray.direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal, false).Length > 0;
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			RaycastHit[] hits = CastAll(Segment(origin, origin), radius, direction, maxDistance, layerMask, queryTriggerInteraction, false);
			hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
			return hits.Length > 0;
		}

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			return CastAll(Segment(origin, origin), radius, direction, maxDistance, layerMask, queryTriggerInteraction, true);
		}

		public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			return Fill(CastAll(Segment(origin, origin), radius, direction, maxDistance, layerMask, queryTriggerInteraction, true), results);
		}

		public static int CapsuleCastNonAlloc(Vector3 point1, Vector3 point2, float radius, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			return Fill(CastAll(Segment(point1, point2), radius, direction, maxDistance, layerMask, queryTriggerInteraction, true), results);
		}

		public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance, int layerMask)
		{
			return CastAll(BoxPoints(center, halfExtents, orientation), 0f, direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal, false).Length > 0;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			return OverlapSphere(position, radius, layerMask, QueryTriggerInteraction.UseGlobal);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			return Overlap(Segment(position, position), radius, layerMask, queryTriggerInteraction);
		}

		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			return Fill(Overlap(Segment(position, position), radius, layerMask, queryTriggerInteraction), results);
		}

		public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask)
		{
			return Fill(Overlap(Segment(point0, point1), radius, layerMask, QueryTriggerInteraction.UseGlobal), results);
		}

		// ---- the queries
		static Vector3[][] Segment(Vector3 a, Vector3 b) { return new[] { new[] { a, b } }; }

		// A box is cast as points spread over its surface.
		static Vector3[][] BoxPoints(Vector3 center, Vector3 half, Quaternion rotation)
		{
			var list = new List<Vector3[]>();
			float[] steps = { -1f, -0.5f, 0f, 0.5f, 1f };
			foreach (float x in steps) foreach (float y in steps) foreach (float z in steps)
			{
				// The box is cast as 98 points: the 125 grid points minus the 27 inside. A
				// collider thin enough to pass between them is missed, while Unity's box cast
				// would hit it.
				if (Mathf.Abs(x) < 1f && Mathf.Abs(y) < 1f && Mathf.Abs(z) < 1f) continue;
				Vector3 p = center + rotation * new Vector3(x * half.x, y * half.y, z * half.z);
				list.Add(new[] { p, p });
			}
			return list.ToArray();
		}

		static int Fill<T>(T[] found, T[] results)
		{
			int n = Math.Min(found.Length, results.Length);
			Array.Copy(found, results, n);
			return n;
		}

		static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction qti)
		{
			bool triggers = qti == QueryTriggerInteraction.Collide || (qti == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
				if (c.Live && (layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger)) yield return c;
		}

		static float Distance(Shape s, Vector3[][] query, Vector3 offset, out Vector3 at)
		{
			float best = float.MaxValue;
			at = Vector3.zero;
			foreach (Vector3[] seg in query)
			{
				float d = s.Distance(seg[0] + offset, seg[1] + offset, out Vector3 p);
				if (d < best) { best = d; at = p; }
			}
			return best;
		}

		static Collider[] Overlap(Vector3[][] query, float radius, int layerMask, QueryTriggerInteraction qti)
		{
			return Candidates(layerMask, qti).Where(c => Distance(c.GetShape(), query, Vector3.zero, out _) <= radius).ToArray();
		}

		static RaycastHit[] CastAll(Vector3[][] query, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction qti, bool keepInitialOverlaps)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Candidates(layerMask, qti))
				if (Cast(c, c.GetShape(), query, radius, direction, maxDistance, keepInitialOverlaps, out RaycastHit hit)) hits.Add(hit);
			// Hits come back nearest first, but Unity's RaycastAll and SphereCastAll results have
			// no set order.
			return hits.OrderBy(h => h.distance).ToArray();
		}

		internal static bool Cast(Collider c, Shape s, Vector3 p, Vector3 q, float radius, Vector3 direction, float maxDistance, bool keepInitialOverlaps, out RaycastHit hit)
		{
			return Cast(c, s, Segment(p, q), radius, direction, maxDistance, keepInitialOverlaps, out hit);
		}

		// Conservative advancement: the query moves by its distance to the shape until it touches it.
		static bool Cast(Collider c, Shape s, Vector3[][] query, float radius, Vector3 direction, float maxDistance, bool keepInitialOverlaps, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			Vector3 dir = direction.normalized;
			if (dir == Vector3.zero) return false;
			float t = 0f;
			for (int i = 0; i < 1000 && t <= maxDistance; i++)
			{
				float d = Distance(s, query, dir * t, out Vector3 at) - radius;
				if (d > Epsilon) { t += d; continue; }
				if (i == 0)
				{
					if (!keepInitialOverlaps) return false;
					hit = new RaycastHit { m_Collider = c, point = Vector3.zero, normal = -dir, distance = 0f };
					return true;
				}
				Vector3 back = at - dir * 0.01f;
				Vector3 point = s.Closest(at);
				Vector3 normal = (back - s.Closest(back)).normalized;
				hit = new RaycastHit { m_Collider = c, point = point, normal = normal == Vector3.zero ? -dir : normal, distance = t };
				if (c is MeshCollider mc) hit.textureCoord = mc.TextureCoord(point);
				return true;
			}
			return false;
		}
	}
}
