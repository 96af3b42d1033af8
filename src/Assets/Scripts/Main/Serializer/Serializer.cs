/*
 * Wraps Json.NET with two fixed pairs of settings. Writing leaves out members that hold null or
 * default values. Reading fills defaults for missing members and may use non-public parameterless
 * constructors. When the static type is object, a $type entry is written for every object,
 * otherwise only where the runtime type differs from the declared one. Failures are logged and
 * returned as null or default rather than thrown.
 */
using pellavel;
using System;
using Newtonsoft.Json;

namespace rpg
{
	public static class Serializer
	{
		private class CustomSerializer
		{
			public readonly JsonSerializerSettings serializationSettings;
			public readonly JsonSerializerSettings deserializationSettings;

			public CustomSerializer(JsonSerializerSettings ss, JsonSerializerSettings ds)
			{
				serializationSettings = ss;
				deserializationSettings = ds;
			}
		}

		/// <summary>
		/// Objects mode records the type of every object, so a value held only as object can be
		/// rebuilt with its real type.
		/// </summary>
		private static readonly CustomSerializer m_typeNameObjects = new CustomSerializer(
							new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore, TypeNameHandling = TypeNameHandling.Objects },
							new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Populate, TypeNameHandling = TypeNameHandling.Objects, ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor });

		/// <summary>
		/// Auto mode records a type only where an object's runtime type differs from its declared
		/// type, which keeps typed JSON smaller.
		/// </summary>
		private static readonly CustomSerializer m_typeNameAuto = new CustomSerializer(
							new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore, TypeNameHandling = TypeNameHandling.Auto },
							new JsonSerializerSettings { DefaultValueHandling = DefaultValueHandling.Populate, TypeNameHandling = TypeNameHandling.Auto, ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor });

		public static string Serialize<T>(T obj)
		{
			return ToJSON(obj, GetSerializationSettings<T>().serializationSettings);
		}
		public static string Serialize_WithTypeName(object obj)
		{
			return ToJSON(obj, m_typeNameObjects.serializationSettings);
		}

		public static T Deserialize<T>(string data)
		{
			return FromJSON<T>(data, GetSerializationSettings<T>().deserializationSettings);
		}
		public static object Deserialize(string data)
		{
			return FromJSON(data, m_typeNameAuto.deserializationSettings);
		}

		private static CustomSerializer GetSerializationSettings<T>()
		{
			// Serialize<object>(x) uses the Objects settings, while Serialize<Foo>(x) uses the
			// Auto settings.
			return typeof(T) == typeof(object) ? m_typeNameObjects : m_typeNameAuto;
		}

		private static string ToJSON(object obj, JsonSerializerSettings settings)
		{
			// Null input gives an empty string, while a failed conversion gives null. FromJSON
			// turns an empty string back into default.
			if (obj == null) return ""; // Сам по себе null это не JSON!
			try
			{
				return JsonConvert.SerializeObject(obj, Formatting.None, settings);
			}
			catch(Exception e)
			{
				LOG.Exception("ToJSON:", e);
				return null;
			}
		}
		private static T FromJSON<T>(string json, JsonSerializerSettings settings)
		{
			if (string.IsNullOrEmpty(json))
				return default(T);
			try
			{
				return JsonConvert.DeserializeObject<T>(json, settings);
			}
			catch(Exception e)
			{
				LOG.Exception("FromJSON:", e);
				return default(T);
			}
		}
		private static object FromJSON(string json, JsonSerializerSettings settings)
		{
			if (string.IsNullOrEmpty(json))
				return null;
			try
			{
				return JsonConvert.DeserializeObject(json, settings);
			}
			catch (Exception e)
			{
				LOG.Exception("FromJSON:", e);
				return null;
			}
		}

		public static bool GetSerializedParam<T>(object param, out T value)
		{ // Через JSON приходят коряво типизированные value. Эта хелпер выравнивает.
			if (param is T)
			{
				value = (T)param;
				return true;
			}

			value = default(T);
			// The target comes from the runtime type of default(T). If T is nullable, default is
			// null, no branch matches and the method returns false. For example, long 5 with T=int
			// sets value to 5 and returns true.
			if (param is long){ // целые через JSON всегда парсятся в long.
				if (value is int){
					value = ((((int)(long)param))is T) ? ((T)(object)((int)(long)param)) : value; return true;
				}else if (value is uint){
					value = ((((uint)(long)param))is T) ? ((T)(object)((uint)(long)param)) : value; return true;
				}else if (value is ulong){
					value = ((((ulong)(long)param))is T) ? ((T)(object)((ulong)(long)param)) : value; return true;
				}
				return false;
			}else if (param is double){ // дробные через JSON парсятся всегда в double
				if (value is float){
					value = ((((float)(double)param)) is T) ? ((T)(object)((float)(double)param)) : value; return true;
				}else if (value is decimal){
					value = ((((decimal)(double)param)) is T) ? ((T)(object)((decimal)(double)param)) : value; return true;
				}
				return false;
			}
			// Any other kind of value, such as a string when T is int, leaves value at default and
			// returns false.
			return false;
		}

	}
}
