// Stand-in for the maker's ClientSDK.Utils.Json (outside library, not to be had): JSON text to objects and back through
// Newtonsoft.Json, with JsonFx's data conventions (JsonFx.Json.Resolvers.JsonNameResolver), and honours
// JsonConstructor/JsonValue below.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JsonFx.Json.Resolvers;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ClientSDK.Utils
{
    [AttributeUsage(AttributeTargets.Constructor)]
    public class JsonConstructorAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class JsonValueAttribute : Attribute { }

    public static class Json
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = JsonNameResolver.Instance,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            DateParseHandling = DateParseHandling.None,
            Converters = { new ValueMethodConverter() },
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static string GetJsonString(object value, bool prettyPrint = false, bool writeNulls = true)
        {
            var settings = new JsonSerializerSettings
            {
                ContractResolver = Settings.ContractResolver,
                Converters = Settings.Converters,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                Formatting = prettyPrint ? Formatting.Indented : Formatting.None,
                NullValueHandling = writeNulls ? NullValueHandling.Include : NullValueHandling.Ignore,
            };
            return JsonConvert.SerializeObject(value, settings);
        }

        public static T GetObjectFromJson<T>(string json)
        {
            return (T)GetObjectFromJson(json, typeof(T));
        }

        internal static object GetObjectFromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            try
            {
                return JsonConvert.DeserializeObject(json, type, Settings);
            }
            catch (JsonException e)
            {
                Logger.LogError("Json: can't read " + type.Name + ": " + e.Message);
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
        }

        internal static JsonSerializer Serializer { get { return JsonSerializer.Create(Settings); } }
    }

    // A type with a [JsonValue] method is written as that method's result and read back through its [JsonConstructor].
    class ValueMethodConverter : JsonConverter
    {
        static MethodInfo ValueMethod(Type t)
        {
            return t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .FirstOrDefault(m => m.IsDefined(typeof(JsonValueAttribute), true) && m.GetParameters().Length == 0);
        }

        public override bool CanConvert(Type objectType) { return ValueMethod(objectType) != null; }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, ValueMethod(value.GetType()).Invoke(value, null));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            ConstructorInfo ctor = objectType.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .First(c => c.IsDefined(typeof(JsonConstructorAttribute), true) && c.GetParameters().Length == 1);
            return ctor.Invoke(new[] { serializer.Deserialize(reader, ctor.GetParameters()[0].ParameterType) });
        }
    }
}
