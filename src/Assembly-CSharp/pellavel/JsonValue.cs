using Newtonsoft.Json.Linq;

namespace pellavel
{
	// a value of a JSON object or array; a member of an object is a pair of its key and value
	public class JsonValue
	{
		string m_key;
		JToken m_value;

		public JsonValue(string key, JToken value)
		{
			m_key = key;
			m_value = value;
		}

		public bool isPair { get { return m_key != null; } }

		public bool GetPairKey(out string key)
		{
			key = m_key;
			return isPair;
		}

		public bool GetPairValue_Object(out JsonData value)
		{
			var obj = isPair ? m_value as JObject : null;
			value = obj != null ? new JsonData(obj) : null;
			return obj != null;
		}

		public bool GetPairValue_Float(out float value)
		{
			double d = 0.0;
			bool ok = isPair && ToDouble(m_value, out d);
			value = (float)d;
			return ok;
		}

		internal static bool ToDouble(JToken token, out double value)
		{
			bool ok = token != null && (token.Type == JTokenType.Float || token.Type == JTokenType.Integer);
			value = ok ? (double)token : 0.0;
			return ok;
		}
	}
}
