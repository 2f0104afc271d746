// Stand-in for the game engine (UnityEngine): JSON of serialized fields (public and [SerializeField], never
// properties), handed on to Newtonsoft.Json. A reference to an engine object is written as its name and read
// back through EngineRuntime.ResolveAsset; a data asset may also be given inline as a JSON object.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		private static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
		{
			ContractResolver = new FieldResolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
			FloatParseHandling = FloatParseHandling.Double
		};

		public static string ToJson(object obj)
		{
			return ToJson(obj, false);
		}

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null)
			{
				return "";
			}
			return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);
		}

		public static T FromJson<T>(string json)
		{
			// Any type is accepted here, MonoBehaviour and ScriptableObject included; the engine
			// refuses types derived from UnityEngine.Object in FromJson and needs
			// FromJsonOverwrite for them.
			T result = JsonConvert.DeserializeObject<T>(json, s_Settings);
			if (result != null)
			{
				EngineRuntime.InitSerializedDefaults(result);
			}
			return result;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			JsonConvert.PopulateObject(json, objectToOverwrite, s_Settings);
			EngineRuntime.InitSerializedDefaults(objectToOverwrite);
		}

		private sealed class FieldResolver : DefaultContractResolver
		{
			private static readonly ObjectReferenceConverter s_ObjectReference = new ObjectReferenceConverter();

			// As the engine does, a class without a parameterless constructor is made without calling one.
			protected override JsonObjectContract CreateObjectContract(Type objectType)
			{
				JsonObjectContract contract = base.CreateObjectContract(objectType);
				if (!objectType.IsValueType && !objectType.IsAbstract && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
				{
					contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
					contract.DefaultCreatorNonPublic = false;
				}
				return contract;
			}

			// A field hidden by one of the same name in a derived class is left out.
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				Dictionary<string, MemberInfo> byName = new Dictionary<string, MemberInfo>();
				foreach (FieldInfo field in EngineRuntime.SerializedFields(objectType))
				{
					byName.Remove(field.Name);
					byName[field.Name] = field;
				}
				return new List<MemberInfo>(byName.Values);
			}

			protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
			{
				IList<JsonProperty> properties = base.CreateProperties(type, memberSerialization);
				foreach (JsonProperty property in new List<JsonProperty>(properties))
				{
					FieldInfo field = (FieldInfo)property.DeclaringType.GetField(property.UnderlyingName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					foreach (FormerlySerializedAsAttribute former in field.GetCustomAttributes<FormerlySerializedAsAttribute>())
					{
						JsonProperty old = CreateProperty(field, memberSerialization);
						old.PropertyName = former.oldName;
						old.ShouldSerialize = _ => false;
						properties.Add(old);
					}
				}
				return properties;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				property.Readable = true;
				property.Writable = true;
				Type type = property.PropertyType;
				if (typeof(Object).IsAssignableFrom(type))
				{
					property.Converter = s_ObjectReference;
				}
				else if (typeof(Object).IsAssignableFrom(EngineRuntime.ElementType(type) ?? typeof(object)))
				{
					property.ItemConverter = s_ObjectReference;
				}
				return property;
			}
		}

		private sealed class ObjectReferenceConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType)
			{
				return typeof(Object).IsAssignableFrom(objectType);
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				Object o = value as Object;
				if (o == null)
				{
					writer.WriteNull();
				}
				else
				{
					// The engine writes an object reference as its instance id, not its name.
					writer.WriteValue(o.name);
				}
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				if (reader.TokenType == JsonToken.Null)
				{
					return null;
				}
				if (reader.TokenType == JsonToken.String)
				{
					string key = (string)reader.Value;
					return string.IsNullOrEmpty(key) ? null : EngineRuntime.LoadAsset(objectType, key);
				}
				JObject data = JObject.Load(reader);
				if (!typeof(ScriptableObject).IsAssignableFrom(objectType) || objectType.IsAbstract)
				{
					return null;
				}
				ScriptableObject asset = ScriptableObject.CreateInstance(objectType);
				using (JsonReader inner = data.CreateReader())
				{
					serializer.Populate(inner, asset);
				}
				return asset;
			}
		}
	}
}
