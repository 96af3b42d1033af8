// Stand-in for Unity's JsonUtility: JSON of the fields Unity serializes (public or [SerializeField]), through Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	internal static class JsonUtility
	{
		class FieldsResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				if (objectType.IsPrimitive || objectType == typeof(string)) return base.GetSerializableMembers(objectType);
				return SerializedFields.Of(objectType).Cast<MemberInfo>().ToList();
			}
			// a class made anew for the JSON starts as Unity's does: the fields the JSON leaves out empty, not null
			protected override JsonObjectContract CreateObjectContract(Type objectType)
			{
				JsonObjectContract c = base.CreateObjectContract(objectType);
				Func<object> create = c.DefaultCreator;
				if (create != null) c.DefaultCreator = () => { object o = create(); SerializedFields.Init(o); return o; };
				return c;
			}
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				if (typeof(Object).IsAssignableFrom(p.PropertyType)) p.Converter = AssetReference.instance;
				Type item = p.PropertyType.IsArray ? p.PropertyType.GetElementType() : p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(List<>) ? p.PropertyType.GetGenericArguments()[0] : null;
				if (item != null && typeof(Object).IsAssignableFrom(item)) p.ItemConverter = AssetReference.instance;
				return p;
			}
		}

		// A reference to an asset (alone or in an array or list) is written as its path under Resources and read back through Resources.Load.
		class AssetReference : JsonConverter
		{
			public static readonly AssetReference instance = new AssetReference();
			public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }
			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				if (reader.TokenType == JsonToken.String) return Resources.Load((string)reader.Value, objectType);
				serializer.Deserialize(reader);
				return null;
			}
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { writer.WriteNull(); }
		}

		static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
		{
			ContractResolver = new FieldsResolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		};

		internal static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json)) return;
			JsonConvert.PopulateObject(json, objectToOverwrite, s_settings);
		}
	}
}
