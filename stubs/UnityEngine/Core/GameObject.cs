// Stand-in for Unity's GameObject: components, activation, tags, layers, hierarchy lookups, messages.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
	internal enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> s_all = new List<GameObject>();
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_dontDestroy, m_destroying;
		internal string m_sceneName;
		bool m_activeSelf = true;
		Transform m_transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_sceneName = SceneManager.GetActiveScene().name;
			s_all.Add(this);
			Type tt = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
			m_transform = (Transform)Activator.CreateInstance(tt, true);
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			foreach (Type t in components)
				if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}

		// An asset's object: in no scene, never awake; its copies are.
		internal bool m_asset;
		internal static GameObject CreateAsset(string name) { GameObject go = new GameObject(name); go.m_asset = true; s_all.Remove(go); return go; }

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is kept as the tag here, while Unity throws for a tag that is not defined in
		/// the project's tag list.
		/// </summary>
		internal string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is kept here, while Unity accepts only layers 0 to 31 and logs an error for any
		/// other value.
		/// </summary>
		public int layer { get; set; }
		internal bool isStatic { get; set; }
		/// <summary>
		/// Only a root marked by DontDestroyOnLoad reports the DontDestroyOnLoad scene here, and
		/// its children keep the scene they were created in; in Unity the whole kept hierarchy is
		/// in that scene.
		/// </summary>
		public Scene scene { get { return new Scene(m_dontDestroy ? "DontDestroyOnLoad" : m_sceneName); } }
		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy
		{
			get { return Alive(this) && !m_asset && m_activeSelf && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy); }
		}

		internal void SetActiveSilently(bool value) { m_activeSelf = value; }

		public void SetActive(bool value)
		{
			if (m_activeSelf == value || !Alive(this)) return;
			bool parentActive = m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy;
			if (!value && parentActive) Runtime.Deactivate(this);
			m_activeSelf = value;
			if (value && parentActive) Runtime.Activate(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (!type.IsInstanceOfType(m_transform)) ReplaceTransform(type);
				return m_transform;
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			SerializedFields.Init(c);
			m_components.Add(c);
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type need in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (need != null && GetComponent(need) == null && !need.IsAbstract) AddComponent(need);
			if (activeInHierarchy) Runtime.Awaken(c);
			return c;
		}

		// As Unity does for a RectTransform added to an object: the new transform takes the old one's place, parent, children and values.
		void ReplaceTransform(Type type)
		{
			Transform old = m_transform, t = (Transform)Activator.CreateInstance(type, true);
			t.m_gameObject = this;
			Transform parent = old.parent;
			int index = old.GetSiblingIndex();
			t.localPosition = old.localPosition; t.localRotation = old.localRotation; t.localScale = old.localScale;
			foreach (Transform child in old.m_children.ToArray()) child.SetParent(t, false);
			old.SetParent(null, false);
			m_transform = t;
			m_components[m_components.IndexOf(old)] = t;
			if (parent != null) { t.SetParent(parent, false); t.SetSiblingIndex(index); }
			old.m_destroyed = true;
		}

		/// <summary>
		/// A type that is neither a component nor an interface gives null here, while Unity throws
		/// ArgumentException.
		/// </summary>
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components) if (Alive(c) && type.IsInstanceOfType(c)) return c;
			return null;
		}
		internal T[] GetComponents<T>() { return m_components.Where(c => Alive(c) && c is T).Cast<T>().ToArray(); }
		internal Component[] GetComponents(Type type) { return m_components.Where(c => Alive(c) && type.IsInstanceOfType(c)).ToArray(); }

		internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (Transform child in m_transform.m_children.ToArray())
				foreach (GameObject go in child.gameObject.SelfAndDescendants(includeInactive)) yield return go;
		}
		internal IEnumerable<GameObject> SelfAndAncestors()
		{
			for (Transform t = m_transform; t != null; t = t.parent) yield return t.gameObject;
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		internal T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
		}
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			return SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();
		}
		public T GetComponentInParent<T>() { return GetComponentsInParent<T>(false).FirstOrDefault(); }
		internal T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			return SelfAndAncestors().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				// A path of one part, such as "/Player", leaves parts with a single entry, so
				// parts[1] throws IndexOutOfRangeException here, while Unity finds that root
				// object.
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject root in s_all.ToArray())
					if (root && root.activeInHierarchy && root.transform.parent == null && root.name == parts[0])
					{
						Transform t = root.transform.Find(parts[1]);
						if (t && t.gameObject.activeInHierarchy) return t.gameObject;
					}
				return null;
			}
			return s_all.FirstOrDefault(g => Alive(g) && g.activeInHierarchy && g.name == name);
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
			go.AddComponent<MeshRenderer>();
			switch (type)
			{
				case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
				case PrimitiveType.Capsule: case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
				// Plane and Quad get a BoxCollider here, while Unity gives them a MeshCollider.
				default: go.AddComponent<BoxCollider>(); break;
			}
			return go;
		}

		internal void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		internal void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		internal void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool found = false;
			foreach (Component c in m_components.ToArray())
				if (c is MonoBehaviour mb && Alive(mb)) found |= Runtime.Send(mb, methodName, value);
			if (!found && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		internal override void DestroyNow()
		{
			if (m_destroyed || m_destroying) return;
			m_destroying = true;
			foreach (Transform child in m_transform.m_children.ToArray()) child.gameObject.DestroyNow();
			if (activeInHierarchy) Runtime.Deactivate(this);
			foreach (Component c in m_components.ToArray()) Runtime.DestroyComponent(c);
			m_transform.SetParent(null, true);
			m_destroyed = true;
			s_all.Remove(this);
		}
	}
}
