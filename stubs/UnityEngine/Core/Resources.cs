// Stand-in for Unity's Resources, TextAsset and ScriptableObject: assets read from the Resources folder beside the program.
// A text file is a TextAsset; a ScriptableObject or component asset is a JSON file of its serialized fields; art with no file
// is a blank placeholder of the asked type; a prefab (a GameObject) has no file and loads as null, as a missing asset does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] m_bytes = new byte[0];
		public TextAsset() { }
		internal TextAsset(byte[] bytes) { m_bytes = bytes; }
		public string text { get { return Encoding.UTF8.GetString(m_bytes).TrimStart('\uFEFF'); } }
		public byte[] bytes { get { return m_bytes; } }
		public override string ToString() { return text; }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		internal static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			SerializedFields.Init(so);
			so.Message("Awake");
			so.Message("OnEnable");
			return so;
		}
		internal void Message(string name)
		{
			for (Type t = GetType(); t != typeof(ScriptableObject); t = t.BaseType)
			{
				var m = t.GetMethod(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null) { m.Invoke(this, null); return; }
			}
		}
	}

	public static class Resources
	{
		static readonly Dictionary<(string, Type), Object> s_cache = new Dictionary<(string, Type), Object>();

		internal static string root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		// The stand-in's test hook: the editor's part for a prefab, built in code by a test (inactive, so that nothing in it
		// wakes) and served under its path; its copies are active.
		public static void AddPrefab(string path, GameObject prefab)
		{
			prefab.m_asset = true;
			prefab.SetActiveSilently(true);
			GameObject.s_all.Remove(prefab);
			foreach (Transform t in prefab.GetComponentsInChildren<Transform>(true)) { t.gameObject.m_asset = true; GameObject.s_all.Remove(t.gameObject); }
			s_prefabs[path] = prefab;
		}
		static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase); // as files are
		internal static void ClearPrefabs() { s_prefabs.Clear(); s_cache.Clear(); }

		static string FindFile(string path)
		{
			string full = Path.Combine(root, path.Replace('\\', '/'));
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			string name = Path.GetFileName(full);
			return Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)
				&& !f.EndsWith(".meta"));
		}

		static bool IsArt(Type t)
		{
			return typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(Object) && !typeof(GameObject).IsAssignableFrom(t)
				&& !typeof(Component).IsAssignableFrom(t) && !typeof(ScriptableObject).IsAssignableFrom(t) && t != typeof(TextAsset);
		}

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		internal static Object Load(string path, Type type)
		{
			if (s_cache.TryGetValue((path, type), out Object cached) && Object.Alive(cached)) return cached;
			if (s_prefabs.TryGetValue(path, out GameObject prefab))
				return type.IsAssignableFrom(typeof(GameObject)) ? prefab : typeof(Component).IsAssignableFrom(type) || type.IsInterface ? prefab.GetComponent(type) : null;
			Object asset = LoadFile(FindFile(path), path, type);
			if (asset != null) s_cache[(path, type)] = asset;
			return asset;
		}

		static Object LoadFile(string file, string path, Type type)
		{
			if (file == null)
			{
				if (!IsArt(type)) return null;
				Object art = (Object)Activator.CreateInstance(type, true);
				art.name = Path.GetFileName(path);
				return art;
			}
			Object asset = null;
			if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
			{
				ScriptableObject so = ScriptableObject.CreateInstance(type);
				JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
				asset = so;
			}
			else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
			{
				GameObject go = GameObject.CreateAsset(Path.GetFileName(path));
				Component c = go.AddComponent(type);
				JsonUtility.FromJsonOverwrite(File.ReadAllText(file), c);
				return c;
			}
			else if (type.IsAssignableFrom(typeof(TextAsset))) asset = new TextAsset(File.ReadAllBytes(file));
			else if (IsArt(type)) asset = (Object)Activator.CreateInstance(type, true);
			if (asset != null) asset.name = Path.GetFileName(path);
			return asset;
		}

		public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
		internal static Object[] LoadAll(string path, Type type)
		{
			string dir = Path.Combine(root, path);
			if (!Directory.Exists(dir)) return new Object[0];
			return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal)
				.Select(f => Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f)), type)).Where(o => o != null).ToArray();
		}

		/// <summary>
		/// Does nothing here, so the object stays cached and a later Load returns it, while Unity
		/// unloads the asset and loads it anew.
		/// </summary>
		public static void UnloadAsset(Object asset) { }
	}
}
