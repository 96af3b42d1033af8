// Stand-in for Unity's Material and Shader (UnityEngine): property values and keywords kept, nothing drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
		static readonly HashSet<string> s_keywords = new HashSet<string>();
		internal static readonly PropertyValues s_globals = new PropertyValues();

		Shader() { }

		/// <summary>
		/// Any non-empty name gives a shader, which is made on first use, while Unity returns null
		/// for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			if (!s_shaders.TryGetValue(name, out Shader s) || !s) s_shaders[name] = s = new Shader { name = name };
			return s;
		}

		public static int PropertyToID(string name)
		{
			if (!s_ids.TryGetValue(name ?? "", out int id)) s_ids[name ?? ""] = id = s_ids.Count + 1;
			return id;
		}

		public static void EnableKeyword(string keyword) { s_keywords.Add(keyword); }
		public static void DisableKeyword(string keyword) { s_keywords.Remove(keyword); }

		public static void SetGlobalFloat(string name, float value) { s_globals.Set(PropertyToID(name), value); }
		public static void SetGlobalColor(string name, Color value) { s_globals.Set(PropertyToID(name), value); }
		public static void SetGlobalColor(int nameID, Color value) { s_globals.Set(nameID, value); }
		public static void SetGlobalVector(string name, Vector4 value) { s_globals.Set(PropertyToID(name), value); }
		public static void SetGlobalVector(int nameID, Vector4 value) { s_globals.Set(nameID, value); }
		public static void SetGlobalMatrix(string name, Matrix4x4 value) { s_globals.Set(PropertyToID(name), value); }
		public static Color GetGlobalColor(string name) { return s_globals.Get(PropertyToID(name), new Color(0f, 0f, 0f, 0f)); }
		public static Vector4 GetGlobalVector(string name) { return s_globals.Get(PropertyToID(name), Vector4.zero); }
	}

	internal class PropertyValues
	{
		readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

		public void Set(int id, object value) { m_values[id] = value; }
		public T Get<T>(int id, T fallback) { return m_values.TryGetValue(id, out object v) && v is T t ? t : fallback; }
		public void CopyFrom(PropertyValues other) { foreach (var kv in other.m_values) m_values[kv.Key] = kv.Value; }
	}

	public class Material : Object
	{
		internal readonly PropertyValues m_values = new PropertyValues();
		readonly HashSet<string> m_keywords = new HashSet<string>();

		internal Shader shader { get; set; }

		Material() { }
		public Material(Shader shader) { this.shader = shader; name = shader ? shader.name : ""; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			m_values.CopyFrom(source.m_values);
			m_keywords.UnionWith(source.m_keywords);
		}

		/// <summary>
		/// This is always the _MainTex property here, but Unity uses the property the shader marks
		/// as its main texture, which may have another name.
		/// </summary>
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetFloat(string name, float value) { m_values.Set(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { m_values.Set(nameID, value); }
		public void SetTexture(string name, Texture value) { m_values.Set(Shader.PropertyToID(name), value); }
		public Texture GetTexture(string name) { return m_values.Get<Texture>(Shader.PropertyToID(name), null); }

		public bool IsKeywordEnabled(string keyword) { return m_keywords.Contains(keyword); }
	}
}
