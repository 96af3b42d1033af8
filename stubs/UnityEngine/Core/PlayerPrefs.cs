// Stand-in for Unity's PlayerPrefs: values kept in a JSON file in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_values;
		static string s_loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (s_values == null || s_loadedFrom != FilePath)
				{
					s_loadedFrom = FilePath;
					s_values = File.Exists(s_loadedFrom)
						? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(s_loadedFrom)) ?? new Dictionary<string, object>()
						: new Dictionary<string, object>();
				}
				return s_values;
			}
		}

		/// <summary>
		/// Each set writes the file at once, while Unity writes to disk only on Save or on
		/// quitting.
		/// </summary>
		static void Set(string key, object value) { Values[key] = value; Save(); }

		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static string GetString(string key) { return GetString(key, ""); }
		internal static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented)); }
	}
}
