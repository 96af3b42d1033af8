// Stand-in for Unity's Collider, SphereCollider, BoxCollider, CapsuleCollider, MeshCollider and PhysicMaterial (UnityEngine): simple shapes in world space, no simulation.
using System;

namespace UnityEngine
{
	public class PhysicMaterial : Object
	{
		public PhysicMaterial() { }
	}

	public abstract class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		internal Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		/// <summary>
		/// Works out the world-space box even when the collider is disabled or its object inactive,
		/// where Unity gives empty bounds.
		/// </summary>
		public Bounds bounds
		{
			get
			{
				Shape s = GetShape();
				Vector3 half = s.box
					? Abs(s.rotation * new Vector3(s.half.x, 0, 0)) + Abs(s.rotation * new Vector3(0, s.half.y, 0)) + Abs(s.rotation * new Vector3(0, 0, s.half.z))
					: Abs(s.b - s.a) * 0.5f + Vector3.one * s.radius;
				return new Bounds(s.box ? s.a : (s.a + s.b) * 0.5f, half * 2f);
			}
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			Shape s = GetShape();
			return Physics.Cast(this, s, ray.origin, ray.origin, 0f, ray.direction, maxDistance, false, out hitInfo);
		}

		internal bool Live { get { return enabled && Alive(this) && gameObject.activeInHierarchy; } }

		internal abstract Shape GetShape();

		internal static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }
		internal static float MaxAbs(Vector3 v) { return Mathf.Max(Mathf.Abs(v.x), Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.z))); }
	}

	// A collider in world space: a segment a-b with a radius (sphere, capsule) or an oriented box (centre a).
	internal struct Shape
	{
		public bool box;
		public Vector3 a, b, half;
		public float radius;
		public Quaternion rotation;

		public static Shape Capsule(Vector3 a, Vector3 b, float r) { return new Shape { a = a, b = b, radius = r, rotation = Quaternion.identity }; }
		public static Shape Box(Vector3 center, Vector3 half, Quaternion rotation) { return new Shape { box = true, a = center, b = center, half = half, rotation = rotation }; }

		public Vector3 Closest(Vector3 p)
		{
			if (box)
			{
				Vector3 l = Quaternion.Inverse(rotation) * (p - a);
				l = new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
				return a + rotation * l;
			}
			Vector3 c = ClosestOnSegment(a, b, p);
			Vector3 d = p - c;
			float m = d.magnitude;
			return m <= radius ? p : c + d * (radius / m);
		}

		public float Distance(Vector3 p) { return (p - Closest(p)).magnitude; }

		public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ab = b - a;
			float len = ab.sqrMagnitude;
			if (len < 1e-12f) return a;
			return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
		}

		// Distance from segment p-q to this shape and the point of the segment where it is met (convex in s, so a ternary search finds it).
		public float Distance(Vector3 p, Vector3 q, out Vector3 at)
		{
			if ((q - p).sqrMagnitude < 1e-12f) { at = p; return Distance(p); }
			float lo = 0f, hi = 1f;
			for (int i = 0; i < 40; i++)
			{
				float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
				if (Distance(Vector3.Lerp(p, q, m1)) <= Distance(Vector3.Lerp(p, q, m2))) hi = m2; else lo = m1;
			}
			at = Vector3.Lerp(p, q, (lo + hi) * 0.5f);
			return Distance(at);
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override Shape GetShape()
		{
			Vector3 c = transform.TransformPoint(center);
			return Shape.Capsule(c, c, radius * MaxAbs(transform.lossyScale));
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Shape GetShape()
		{
			return Shape.Box(transform.TransformPoint(center), Abs(Vector3.Scale(size, transform.lossyScale)) * 0.5f, transform.rotation);
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		internal int direction { get; set; } = 1;

		internal override Shape GetShape()
		{
			Vector3 scale = Abs(transform.lossyScale);
			Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
			float axisScale = scale[direction < 0 || direction > 2 ? 1 : direction];
			float r = radius * (direction == 0 ? Mathf.Max(scale.y, scale.z) : direction == 2 ? Mathf.Max(scale.x, scale.y) : Mathf.Max(scale.x, scale.z));
			float h = Mathf.Max(0f, height * axisScale * 0.5f - r);
			Vector3 c = transform.TransformPoint(center);
			Vector3 d = transform.rotation * axis * h;
			return Shape.Capsule(c - d, c + d, r);
		}
	}

	public class MeshCollider : Collider
	{
		internal Mesh sharedMesh { get; set; }

		// The mesh is answered as its bounds.
		internal override Shape GetShape()
		{
			// With no mesh this stub still answers a zero-size box at the object's position,
			// whereas a Unity MeshCollider without a mesh hits nothing.
			Bounds b = sharedMesh ? sharedMesh.bounds : new Bounds();
			return Shape.Box(transform.TransformPoint(b.center), Abs(Vector3.Scale(b.size, transform.lossyScale)) * 0.5f, transform.rotation);
		}

		/// <summary>
		/// Unity reads the mesh's UVs at the hit triangle, but this stub maps the point into the
		/// mesh bounds by its thinnest side: for bounds 2 by 0 by 4 it returns (x/2, z/4).
		/// </summary>
		internal Vector2 TextureCoord(Vector3 worldPoint)
		{
			if (!sharedMesh) return Vector2.zero;
			Bounds b = sharedMesh.bounds;
			Vector3 l = transform.InverseTransformPoint(worldPoint) - b.min;
			Vector3 s = b.size;
			float u = s.x > 0 ? l.x / s.x : 0f, v = s.y > 0 ? l.y / s.y : 0f, w = s.z > 0 ? l.z / s.z : 0f;
			if (s.y <= s.x && s.y <= s.z) return new Vector2(u, w);
			if (s.z <= s.x) return new Vector2(u, v);
			return new Vector2(w, v);
		}
	}
}
