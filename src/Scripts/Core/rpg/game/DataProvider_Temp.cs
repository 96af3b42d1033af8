/*
 * Keeps string data in memory, in a dictionary keyed by slash-separated paths, and serves it
 * through the same load, save, delete and subprovider calls as the other data providers. Each key
 * is built by GetPath from an optional path modifier and this provider's prefix. Subproviders
 * share one dictionary, so writes through any of them are seen by all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace rpg.game
{
	public class DataProvider_Temp : IDataProviderExt
	{
		public DataProvider_Temp(Dictionary<string, string> data, IDataSerializer<string> serializer, string subpath = "", Func<string, string> pathModifier = null)
		{
			m_data = data;
			if (m_data == null)
			{
				m_data = new Dictionary<string, string>();
			}
			m_serializer = serializer;
			m_subpath = subpath;
			m_pathModifier = pathModifier;
		}

		public void SetData(string path, string data)
		{
			m_data[path] = data;
		}

		/// <summary>
		/// Runs the modifier first, then prefixes the subpath and turns backslashes into '/', so
		/// that keys look the same on every platform. For example, with subpath "save" and id
		/// "slot1" this gives "save/slot1".
		/// </summary>
		private string GetPath(string sub)
		{
			if (m_pathModifier != null)
			{
				sub = m_pathModifier(sub);
			}
			return Path.Combine(m_subpath, sub).Replace('\\', '/');
		}

		public bool Exist(string id)
		{
			string path = GetPath(id);
			return m_data.ContainsKey(path);
		}

		/// <summary>
		/// A missing key gives default(T). Strings are returned as stored, and any other type is
		/// parsed by the serializer.
		/// </summary>
		public T Load<T>(string id)
		{
			string data;
			if (!m_data.TryGetValue(GetPath(id), out data))
			{
				return default(T);
			}
			if (typeof(T) == typeof(string))
			{
				return (T)(object)data;
			}
			return m_serializer.Deserialize<T>(data);
		}

		public void Save<T>(string id, T data)
		{
			// Only string values with a non-empty id are stored.
			if (!string.IsNullOrEmpty(id) && typeof(T) == typeof(string))
			{
				m_data[GetPath(id)] = (string)(object)data;
			}
		}

		public void Delete(string id)
		{
			if (Exist(id))
			{
				m_data.Remove(GetPath(id));
			}
		}

		public void DeleteFolder(string path)
		{
			Delete(path);
			// With an empty folder the prefix is "", which matches every key, so the whole shared
			// dictionary is cleared.
			string folder = GetPath(path).TrimEnd('/');
			string prefix = (folder.Length == 0) ? "" : folder + "/";
			// The keys are copied first because removing entries while enumerating the dictionary
			// would throw.
			foreach (string key in new List<string>(m_data.Keys))
			{
				if (key.StartsWith(prefix, StringComparison.Ordinal))
				{
					m_data.Remove(key);
				}
			}
		}

		public IDataProviderExt GetSubprovider(string path, Func<string, string> pathModifier = null)
		{
			return new DataProvider_Temp(m_data, m_serializer, GetPath(path), (pathModifier != null) ? pathModifier : m_pathModifier);
		}

		private Dictionary<string, string> m_data;
		private IDataSerializer<string> m_serializer;
		private string m_subpath = "";
		private Func<string, string> m_pathModifier;
	}

}
