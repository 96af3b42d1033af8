// Stand-in for Unity's UnityEngine.SceneManagement: one active scene by name; a load takes effect at the end of the frame,
// destroying the old scene's objects (less those kept by DontDestroyOnLoad). A new scene is empty: its content was the editor's.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		readonly string m_name;
		internal Scene(string name) { m_name = name; }
		public string name { get { return m_name; } }
		internal string path { get { return "Assets/Scenes/" + m_name + ".unity"; } }
		public bool isLoaded { get { return m_name != null; } }
		public bool IsValid() { return m_name != null; }
		internal int handle { get { return m_name == null ? 0 : m_name.GetHashCode(); } }
		public GameObject[] GetRootGameObjects()
		{
			string n = m_name;
			return GameObject.s_all.Where(g => g && g.transform.parent == null && g.scene.name == n).ToArray();
		}
		public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }
		public static bool operator ==(Scene a, Scene b) { return a.m_name == b.m_name; }
		public static bool operator !=(Scene a, Scene b) { return a.m_name != b.m_name; }
		public override bool Equals(object o) { return o is Scene s && s == this; }
		public override int GetHashCode() { return handle; }
	}

	public static class SceneUtility
	{
		public static string GetScenePathByBuildIndex(int buildIndex)
		{
			return buildIndex >= 0 && buildIndex < SceneManager.buildScenes.Count ? new Scene(SceneManager.buildScenes[buildIndex]).path : "";
		}
	}

	public static class SceneManager
	{
		// Scene names by build index; the host or a test may list them as the build settings would.
		public static readonly List<string> buildScenes = new List<string>();
		static string s_active = "Startup";
		static (string name, LoadSceneMode mode, AsyncOperation op)? s_pending;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;
		public static event UnityAction<Scene, Scene> activeSceneChanged;

		public static int sceneCount { get { return 1; } }
		public static int sceneCountInBuildSettings { get { return buildScenes.Count; } }
		public static Scene GetActiveScene() { return new Scene(s_active); }
		public static Scene GetSceneAt(int index) { return GetActiveScene(); }
		public static Scene GetSceneByName(string name) { return name == s_active ? GetActiveScene() : default(Scene); }

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		/// <summary>
		/// Any name is accepted here, whether or not it is listed in buildScenes, while Unity logs
		/// an error and loads nothing for a scene missing from the build settings.
		/// </summary>
		internal static void LoadScene(string sceneName, LoadSceneMode mode) { s_pending = (sceneName, mode, new AsyncOperation()); }

		internal static void EndOfFrame()
		{
			if (s_pending == null) return;
			var (name, mode, op) = s_pending.Value;
			if (!op.allowSceneActivation) return;
			s_pending = null;
			Scene old = GetActiveScene();
			// An Additive load only completes op and raises sceneLoaded, so the active scene does
			// not change and sceneCount stays 1, while Unity keeps both scenes loaded.
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject go in old.GetRootGameObjects()) go.DestroyNow();
				s_active = name;
				Time.LevelLoaded();
				sceneUnloaded?.Invoke(old);
				activeSceneChanged?.Invoke(old, GetActiveScene());
			}
			op.Complete();
			sceneLoaded?.Invoke(new Scene(name), mode);
		}

		internal static void Reset() { s_active = "Startup"; s_pending = null; }
	}
}
