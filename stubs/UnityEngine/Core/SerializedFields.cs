// Stand-in for Unity's serialization rules: which fields Unity serializes, the values an empty prefab gives them, and their copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class SerializedFields
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

		internal static bool IsStub(Type t) { return t.Assembly == typeof(Object).Assembly; }

		// The fields Unity would serialize: public or [SerializeField], not static, not readonly, not [NonSerialized].
		internal static FieldInfo[] Of(Type type)
		{
			if (s_fields.TryGetValue(type, out FieldInfo[] result)) return result;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Flags))
					if (!f.IsInitOnly && !f.IsNotSerialized && !f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false)
						&& (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))
						list.Add(f);
			return s_fields[type] = list.ToArray();
		}

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			// Arrays and List<T> nest freely here, so int[][], List<int[]> and List<List<int>>
			// count as serialized; Unity's serializer does not serialize a container whose element
			// is itself an array or list.
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t.IsInterface) return false;
			return t.IsDefined(typeof(SerializableAttribute), false) || IsStub(t) && t.IsValueType;
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !t.IsArray
				&& t.IsDefined(typeof(SerializableAttribute), false) && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				&& t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}

		// What an empty prefab gives: "" for strings, empty arrays and lists, new instances of events and [Serializable] classes.
		internal static void Init(object obj, int depth = 0)
		{
			// Nested [Serializable] objects are filled in only to eight levels below the object
			// here; Unity's serializer goes to its depth limit of ten.
			if (depth > 7) return;
			foreach (FieldInfo f in Of(obj.GetType()))
			{
				if (f.GetValue(obj) != null) continue;
				Type t = f.FieldType;
				object value = null;
				if (t == typeof(string)) value = "";
				else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
				else if (IsSerializableClass(t)) { value = Activator.CreateInstance(t, true); Init(value, depth + 1); }
				if (value != null) f.SetValue(obj, value);
			}
		}

		// Copies the serialized state of src into dst (all fields for the stand-in's own types), pointing references at the copies in map.
		internal static void Copy(object src, object dst, Dictionary<Object, Object> map)
		{
			Type type = src.GetType();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
			{
				if (!IsStub(t)) continue;
				foreach (FieldInfo f in t.GetFields(Flags))
					if (!f.IsInitOnly || f.FieldType.IsValueType) f.SetValue(dst, CopyValue(f.GetValue(src), map, true));
			}
			foreach (FieldInfo f in Of(type))
				if (!IsStub(f.DeclaringType)) f.SetValue(dst, CopyValue(f.GetValue(src), map, false));
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, bool shallowObjects)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
				case string _: return v;
				// Each UnityEvent comes back as a new, empty instance, so persistent listeners set
				// on the original are not carried over; Unity's Instantiate copies them with the
				// rest of the serialized data.
				case UnityEventBase _: return Activator.CreateInstance(v.GetType());
				case Array a:
					Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, shallowObjects), i);
					return copy;
			}
			Type t = v.GetType();
			if (t.IsValueType) return v;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)v) list.Add(CopyValue(item, map, shallowObjects));
				return list;
			}
			if (IsSerializableClass(t) && !IsStub(t))
			{
				object copy = Activator.CreateInstance(t, true);
				foreach (FieldInfo f in Of(t)) f.SetValue(copy, CopyValue(f.GetValue(v), map, false));
				return copy;
			}
			return shallowObjects ? v : null;
		}
	}

	internal static class Cloner
	{
		internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				SerializedFields.Copy(original, copy, new Dictionary<Object, Object>());
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = Build(srcGo, map);
			foreach (KeyValuePair<Object, Object> pair in map.ToArray())
				if (pair.Key is Component c && !(c is Transform)) SerializedFields.Copy(c, pair.Value, map);
			root.name = srcGo.name + "(Clone)";
			if (parent != null) root.transform.SetParent(parent, worldPositionStays);
			if (position.HasValue) { root.transform.position = position.Value; root.transform.rotation = rotation.Value; }
			if (srcGo.activeSelf) root.SetActive(true);
			return map[original];
		}

		static GameObject Build(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name, src.transform.GetType() == typeof(Transform) ? new Type[0] : new[] { src.transform.GetType() });
			go.SetActive(false);
			go.tag = src.tag; go.layer = src.layer; go.isStatic = src.isStatic;
			map[src] = go;
			map[src.transform] = go.transform;
			SerializedFields.Copy(src.transform, go.transform, map);
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (Component c in src.m_components)
			{
				if (c is Transform || !Object.Alive(c)) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.m_gameObject = go;
				go.m_components.Add(copy);
				if (c is Behaviour b) ((Behaviour)copy).SetEnabledSilently(b.enabled);
				map[c] = copy;
			}
			foreach (Transform child in src.transform.m_children)
			{
				GameObject cgo = Build(child.gameObject, map);
				cgo.transform.SetParent(go.transform, false);
				if (child.gameObject.activeSelf) cgo.SetActiveSilently(true);
			}
			return go;
		}
	}
}
