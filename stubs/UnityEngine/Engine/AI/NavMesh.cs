// Stand-in for Unity's UnityEngine.AI navmesh queries and build holders: the navmesh is the tops of the added build sources' shapes, paths are straight lines.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.AI
{
	public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
	public enum NavMeshBuildSourceShape { Mesh, Terrain, Box, Sphere, Capsule, ModifierBox }

	public struct NavMeshHit
	{
		public Vector3 position { get; set; }
		internal Vector3 normal { get; set; }
		internal float distance { get; set; }
		public int mask { get; set; }
		internal bool hit { get; set; }
	}

	public sealed class NavMeshPath
	{
		internal Vector3[] m_corners = new Vector3[0];

		public Vector3[] corners { get { return (Vector3[])m_corners.Clone(); } }
		public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

		internal void ClearCorners() { m_corners = new Vector3[0]; status = NavMeshPathStatus.PathInvalid; }
	}

	public struct NavMeshQueryFilter
	{
		float[] m_costs;

		public int agentTypeID { get; set; }
		public int areaMask { get; set; }

		public void SetAreaCost(int areaIndex, float cost)
		{
			// Costs are stored, but no query here reads them and paths ignore area costs; Unity's
			// pathfinding weighs each area by its cost.
			if (m_costs == null) { m_costs = new float[32]; for (int i = 0; i < 32; i++) m_costs[i] = 1f; }
			m_costs[areaIndex] = cost;
		}
	}

	public struct NavMeshBuildSource
	{
		public Matrix4x4 transform { get; set; }
		public Vector3 size { get; set; }
		public NavMeshBuildSourceShape shape { get; set; }
		public int area { get; set; }
		public Object sourceObject { get; set; }
	}

	public struct NavMeshBuildSettings
	{
		internal int agentTypeID { get; set; }
		public float agentRadius { get; set; }
		internal float agentHeight { get; set; }
		internal float agentSlope { get; set; }
		internal float agentClimb { get; set; }
		public bool overrideTileSize { get; set; }
		public int tileSize { get; set; }
		public bool overrideVoxelSize { get; set; }
		public float voxelSize { get; set; }
	}

	public sealed class NavMeshData : Object
	{
		internal NavMeshBuildSource[] m_sources = new NavMeshBuildSource[0];
		internal Bounds m_bounds;

		public NavMeshData() { }
	}

	public struct NavMeshDataInstance
	{
		internal NavMeshData m_data;

		public bool valid { get { return m_data != null && NavMesh.s_active.Contains(m_data); } }
		public void Remove() { NavMesh.RemoveNavMeshData(this); }
	}

	public static class NavMeshBuilder
	{
		// The sources are taken at once; the operation is already done.
		public static AsyncOperation UpdateNavMeshDataAsync(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
		{
			data.m_sources = sources.ToArray();
			data.m_bounds = localBounds;
			NavMesh.s_surfaces = null;
			AsyncOperation op = new AsyncOperation();
			op.Complete();
			return op;
		}

		/// <summary>
		/// Does nothing, as the update has already finished; in Unity this stops a running build.
		/// </summary>
		public static void Cancel(NavMeshData data) { }
	}

	public static class NavMesh
	{
		public const int AllAreas = -1;
		const int NotWalkable = 1;
		const float PathQueryDistance = 2f, Climb = 1f, Step = 0.25f;

		// The project's navigation areas.
		static readonly string[] s_areaNames = { "Walkable", "Not Walkable", "Jump", "LightArea", "LightAreaExtension", "Wall" };

		internal static readonly List<NavMeshData> s_active = new List<NavMeshData>();
		internal static Surface[] s_surfaces;

		internal class Surface { public Bounds box; public int area; public Bounds[] modifiers; public int[] modifierAreas; }

		public static int GetAreaFromName(string areaName) { return Array.IndexOf(s_areaNames, areaName); }

		public static NavMeshBuildSettings GetSettingsByIndex(int index)
		{
			// The index is ignored and the same fixed settings always come back; Unity returns the
			// settings of the agent type at that index.
			return new NavMeshBuildSettings { agentTypeID = 0, agentRadius = 0.5f, agentHeight = 2f, agentSlope = 45f, agentClimb = 0.4f, tileSize = 256, voxelSize = 0.5f / 3f };
		}

		public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData)
		{
			if (navMeshData && !s_active.Contains(navMeshData)) { s_active.Add(navMeshData); s_surfaces = null; }
			return new NavMeshDataInstance { m_data = navMeshData };
		}

		internal static void RemoveNavMeshData(NavMeshDataInstance handle)
		{
			if (handle.m_data != null && s_active.Remove(handle.m_data)) s_surfaces = null;
		}

		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = new NavMeshHit { position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity), distance = float.PositiveInfinity };
			float best = maxDistance;
			bool found = false;
			foreach (Surface s in Surfaces())
			{
				Vector3 min = s.box.min, max = s.box.max;
				Vector3 q = new Vector3(Mathf.Clamp(sourcePosition.x, min.x, max.x), max.y, Mathf.Clamp(sourcePosition.z, min.z, max.z));
				int area = AreaAt(s, q);
				if (!Allowed(area, areaMask)) continue;
				float d = (q - sourcePosition).magnitude;
				if (d > best) continue;
				best = d;
				found = true;
				hit = new NavMeshHit { position = q, normal = Vector3.up, distance = d, mask = 1 << area, hit = true };
			}
			return found;
		}

		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, NavMeshQueryFilter filter)
		{
			return SamplePosition(sourcePosition, out hit, maxDistance, filter.areaMask);
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			path.ClearCorners();
			if (!SamplePosition(sourcePosition, out NavMeshHit start, PathQueryDistance, areaMask)) return false;
			bool endFound = SamplePosition(targetPosition, out NavMeshHit end, PathQueryDistance, areaMask);
			Vector3 goal = endFound ? end.position : targetPosition;
			Vector3 last = Walk(start.position, goal, areaMask, out bool reached);
			path.m_corners = (last - start.position).sqrMagnitude < 1e-8f ? new[] { start.position } : new[] { start.position, last };
			path.status = reached && endFound ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathPartial;
			return true;
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, NavMeshQueryFilter filter, NavMeshPath path)
		{
			return CalculatePath(sourcePosition, targetPosition, filter.areaMask, path);
		}

		// ---- the surfaces
		static bool Allowed(int area, int mask) { return area >= 0 && area != NotWalkable && (mask & (1 << area)) != 0; }

		static int AreaAt(Surface s, Vector3 p)
		{
			int area = s.area;
			for (int i = 0; i < s.modifiers.Length; i++)
			{
				Bounds m = s.modifiers[i];
				if (p.x >= m.min.x && p.x <= m.max.x && p.z >= m.min.z && p.z <= m.max.z && p.y >= m.min.y - Climb && p.y <= m.max.y + Climb) area = s.modifierAreas[i];
			}
			return area;
		}

		// The walkable point under (or near) p, if any.
		internal static bool Ground(Vector3 p, int areaMask, out Vector3 ground)
		{
			ground = p;
			float best = float.MaxValue;
			foreach (Surface s in Surfaces())
			{
				Vector3 min = s.box.min, max = s.box.max;
				if (p.x < min.x || p.x > max.x || p.z < min.z || p.z > max.z) continue;
				float dy = Mathf.Abs(max.y - p.y);
				if (dy > Climb || dy >= best) continue;
				Vector3 q = new Vector3(p.x, max.y, p.z);
				if (!Allowed(AreaAt(s, q), areaMask)) continue;
				best = dy;
				ground = q;
			}
			return best < float.MaxValue;
		}

		// Follows the straight line from a walkable start towards the goal while the ground under it is walkable.
		internal static Vector3 Walk(Vector3 from, Vector3 to, int areaMask, out bool reached)
		{
			Vector3 flat = new Vector3(to.x - from.x, 0f, to.z - from.z);
			int steps = Mathf.CeilToInt(flat.magnitude / Step);
			Vector3 last = from;
			for (int i = 1; i <= steps; i++)
			{
				Vector3 p = from + flat * ((float)i / steps);
				p.y = last.y;
				if (!Ground(p, areaMask, out Vector3 g)) { reached = false; return last; }
				last = g;
			}
			reached = true;
			return steps == 0 ? from : last;
		}

		static Surface[] Surfaces()
		{
			if (s_surfaces != null) return s_surfaces;
			var list = new List<Surface>();
			foreach (NavMeshData data in s_active.ToArray())
			{
				if (!data) { s_active.Remove(data); continue; }
				var modifiers = data.m_sources.Where(s => s.shape == NavMeshBuildSourceShape.ModifierBox).ToArray();
				Bounds[] mb = modifiers.Select(WorldBounds).ToArray();
				int[] ma = modifiers.Select(s => s.area).ToArray();
				foreach (NavMeshBuildSource src in data.m_sources)
				{
					// Terrain sources give no walkable surface here and every other shape walks on
					// the flat top of its world bounding box; Unity's builder voxelizes the real
					// geometry, terrain included, and applies the agent radius, height, slope and
					// climb of the build settings, which UpdateNavMeshDataAsync ignores.
					if (src.shape == NavMeshBuildSourceShape.ModifierBox || src.shape == NavMeshBuildSourceShape.Terrain || src.area == NotWalkable) continue;
					Bounds b = WorldBounds(src);
					if (data.m_bounds.size != Vector3.zero)
					{
						Vector3 min = Vector3.Max(b.min, data.m_bounds.min), max = Vector3.Min(b.max, data.m_bounds.max);
						if (min.x > max.x || min.z > max.z) continue;
						b.SetMinMax(new Vector3(min.x, b.min.y, min.z), new Vector3(max.x, b.max.y, max.z));
					}
					list.Add(new Surface { box = b, area = src.area, modifiers = mb, modifierAreas = ma });
				}
			}
			return s_surfaces = list.ToArray();
		}

		static Bounds WorldBounds(NavMeshBuildSource s)
		{
			Bounds local;
			switch (s.shape)
			{
				case NavMeshBuildSourceShape.Mesh:
					Mesh mesh = s.sourceObject as Mesh;
					local = mesh ? mesh.bounds : new Bounds();
					break;
				case NavMeshBuildSourceShape.Sphere: local = new Bounds(Vector3.zero, Vector3.one * s.size.x); break;
				case NavMeshBuildSourceShape.Capsule: local = new Bounds(Vector3.zero, new Vector3(s.size.x, Mathf.Max(s.size.x, s.size.y), s.size.x)); break;
				default: local = new Bounds(Vector3.zero, s.size); break;
			}
			Matrix4x4 m = s.transform;
			Vector3 e = local.extents;
			Bounds b = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
			for (int i = 0; i < 8; i++)
				b.Encapsulate(m.MultiplyPoint3x4(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
			return b;
		}
	}
}
