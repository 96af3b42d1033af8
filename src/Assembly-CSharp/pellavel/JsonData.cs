/*
 * Wraps a parsed JSON object and reads members through typed Get methods, each giving a default
 * value and false when the key is missing or holds another token type. Nested objects come back as
 * new wrappers, and the members can be listed as key and value pairs.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace pellavel
{
	// a JSON object read with typed lookups; each Get* answers false when the key is missing or of another type
	public class JsonData
	{
		JObject m_object;

		public JsonData(JObject obj)
		{
			m_object = obj;
		}

		public static JsonData ParseJson(string text)
		{
			// Text that parses but isn't an object, such as an array, gives null; text that
			// doesn't parse throws from the parser.
			var obj = JToken.Parse(text) as JObject;
			return obj != null ? new JsonData(obj) : null;
		}

		public static implicit operator bool(JsonData d)
		{
			return d != null;
		}

		public bool GetObject(string key, out JsonData value)
		{
			var obj = m_object[key] as JObject;
			value = obj != null ? new JsonData(obj) : null;
			return obj != null;
		}

		public bool GetInt(string key, out int value)
		{
			var token = m_object[key];
			bool ok = token != null && token.Type == JTokenType.Integer;
			value = ok ? (int)token : 0;
			return ok;
		}

		public bool GetDouble(string key, out double value)
		{
			return JsonValue.ToDouble(m_object[key], out value);
		}

		public bool GetBool(string key, out bool value)
		{
			var token = m_object[key];
			bool ok = token != null && token.Type == JTokenType.Boolean;
			value = ok && (bool)token;
			return ok;
		}

		public IEnumerable<JsonValue> GetObjectEmumerator()
		{
			foreach (var property in m_object.Properties())
				yield return new JsonValue(property.Name, property.Value);
		}
	}
}
