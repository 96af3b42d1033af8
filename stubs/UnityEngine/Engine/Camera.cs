// Stand-in for Unity's Camera, CameraClearFlags, TransparencySortMode, GeometryUtility and Screen (UnityEngine): a simple projection from the transform, nothing drawn.
using System;
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum TransparencySortMode { Default, Perspective, Orthographic, CustomAxis }

	public static class Screen
	{
		static int s_width = 1920, s_height = 1080;

		public static int width { get { return s_width; } }
		public static int height { get { return s_height; } }
		public static Rect safeArea { get { return new Rect(0f, 0f, s_width, s_height); } }
		public static bool fullScreen { get; set; } = true;
		// The display's modes: no display here, so the current size is the only one.
		public static Resolution[] resolutions { get { return new[] { new Resolution { width = s_width, height = s_height, refreshRate = 60 } }; } }

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			// The new size takes effect at once here; Unity applies it only once the current frame
			// has finished.
			s_width = width; s_height = height; fullScreen = fullscreen;
		}
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		internal int refreshRate { get; set; }
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; }
	}

	public class Camera : Behaviour
	{
		float m_aspect = -1f;

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public RenderTexture targetTexture { get; set; }
		internal Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public TransparencySortMode transparencySortMode { get; set; }
		public Vector3 transparencySortAxis { get; set; } = new Vector3(0f, 0f, 1f);

		public float aspect
		{
			get { return m_aspect > 0f ? m_aspect : pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; }
			set { m_aspect = value; }
		}

		public Rect pixelRect
		{
			get
			{
				float w = targetTexture ? targetTexture.width : Screen.width, h = targetTexture ? targetTexture.height : Screen.height;
				return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
			}
		}
		internal int pixelWidth { get { return (int)pixelRect.width; } }
		internal int pixelHeight { get { return (int)pixelRect.height; } }

		// World to camera space as Unity gives it: the camera looks down its -z.
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
				m.m20 = -m.m20; m.m21 = -m.m21; m.m22 = -m.m22; m.m23 = -m.m23;
				return m;
			}
		}

		// Camera space: x right, y up, z forward, from the transform (scale ignored).
		Vector3 ToCamera(Vector3 world) { return Quaternion.Inverse(transform.rotation) * (world - transform.position); }
		Vector3 ToWorld(Vector3 local) { return transform.position + transform.rotation * local; }

		Vector2 HalfSizeAt(float z)
		{
			float h = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(h * aspect, h);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 l = ToCamera(position);
			Vector2 half = HalfSizeAt(l.z);
			if (half.x == 0f || half.y == 0f) return new Vector3(0.5f, 0.5f, l.z);
			return new Vector3(l.x / half.x * 0.5f + 0.5f, l.y / half.y * 0.5f + 0.5f, l.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 half = HalfSizeAt(position.z);
			return ToWorld(new Vector3((position.x - 0.5f) * 2f * half.x, (position.y - 0.5f) * 2f * half.y, position.z));
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			Rect r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}


		Vector3 ScreenToViewport(Vector3 p)
		{
			Rect r = pixelRect;
			return new Vector3(r.width > 0 ? (p.x - r.x) / r.width : 0f, r.height > 0 ? (p.y - r.y) / r.height : 0f, p.z);
		}

		public Ray ScreenPointToRay(Vector3 pos)
		{
			Vector3 v = ScreenToViewport(pos);
			Vector3 origin = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
			Vector3 dir = orthographic ? transform.forward : origin - transform.position;
			return new Ray(origin, dir);
		}

		// Nothing is drawn; a camera that clears to a colour leaves its target filled with that colour.
		public void Render()
		{
			if (targetTexture && clearFlags == CameraClearFlags.SolidColor) targetTexture.Clear(backgroundColor);
		}
		/// <summary>
		/// The shader and tag are ignored and only the colour clear of Render happens.
		/// </summary>
		public void RenderWithShader(Shader shader, string replacementTag) { Render(); }
	}

	public static class GeometryUtility
	{
		// Six planes facing into the frustum: left, right, bottom, top, near, far.
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			float n = camera.nearClipPlane, f = camera.farClipPlane;
			Vector3 Corner(float x, float y, float z) { return camera.ViewportToWorldPoint(new Vector3(x, y, z)); }
			Vector3 n00 = Corner(0, 0, n), n10 = Corner(1, 0, n), n01 = Corner(0, 1, n), n11 = Corner(1, 1, n);
			Vector3 f00 = Corner(0, 0, f), f10 = Corner(1, 0, f), f01 = Corner(0, 1, f), f11 = Corner(1, 1, f);
			Vector3 inside = (n00 + n11 + f00 + f11) * 0.25f;
			Plane Facing(Vector3 a, Vector3 b, Vector3 c)
			{
				Plane p = new Plane(a, b, c);
				return p.GetDistanceToPoint(inside) < 0f ? new Plane(-p.normal, -p.distance) : p;
			}
			return new[]
			{
				Facing(n00, n01, f00), Facing(n10, n11, f10), Facing(n00, n10, f00),
				Facing(n01, n11, f01), Facing(n00, n10, n01), Facing(f00, f10, f01)
			};
		}

		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			foreach (Plane p in planes)
			{
				Vector3 n = p.normal, e = bounds.extents;
				float r = e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z);
				if (p.GetDistanceToPoint(bounds.center) + r < 0f) return false;
			}
			return true;
		}
	}
}
