// Stand-in for the maker's ClientSDK.Utils.Json (outside library, not to be had): JSON text to objects and back through
// Newtonsoft.Json. Like JsonFx it fills properties whatever the access of their setters, honours JsonFx's JsonName and
// JsonIgnore (found by name), leaves out getter-only properties, and honours JsonConstructor/JsonValue below.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
            ContractResolver = new DataContractResolver(),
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

    // Members as JsonFx reads and writes them: public fields, properties with a getter and any setter, and any member
    // named by [JsonName]; [JsonIgnore] leaves a member out; JsonName's ReadWriteMode Read or Write limits the way.
    class DataContractResolver : DefaultContractResolver
    {
        const BindingFlags Declared = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        static CustomAttributeData Find(MemberInfo m, string name)
        {
            return m.GetCustomAttributesData().FirstOrDefault(a => a.AttributeType.Name == name);
        }

        protected override List<MemberInfo> GetSerializableMembers(Type type)
        {
            if (typeof(System.Collections.IEnumerable).IsAssignableFrom(type) && type != typeof(string))
                return base.GetSerializableMembers(type);
            var members = new List<MemberInfo>();
            var names = new HashSet<string>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MemberInfo m in t.GetMembers(Declared))
                {
                    if (!names.Add(m.Name) || Find(m, "JsonIgnoreAttribute") != null || m.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute)))
                        continue;
                    bool named = Find(m, "JsonNameAttribute") != null || Find(m, "JsonPropertyAttribute") != null;
                    if (m is FieldInfo f && !f.IsStatic && (f.IsPublic || named))
                        members.Add(m);
                    else if (m is PropertyInfo p && p.GetIndexParameters().Length == 0 && p.GetGetMethod(true) != null && !p.GetGetMethod(true).IsStatic
                        && ((p.GetGetMethod() != null && p.GetSetMethod(true) != null) || named))
                        members.Add(m);
                }
            }
            return members;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty prop = base.CreateProperty(member, memberSerialization);
            prop.Readable = true;
            prop.Writable = !(member is PropertyInfo p) || p.GetSetMethod(true) != null;
            CustomAttributeData name = Find(member, "JsonNameAttribute");
            if (name != null && name.ConstructorArguments.Count > 0)
            {
                if (name.ConstructorArguments[0].Value is string n && n.Length > 0) prop.PropertyName = n;
                if (name.ConstructorArguments.Count > 1)
                {
                    CustomAttributeTypedArgument mode = name.ConstructorArguments[1];
                    string modeName = mode.ArgumentType.IsEnum ? Enum.GetName(mode.ArgumentType, mode.Value) : null;
                    if (modeName == "Read") prop.Readable = false;   // read from JSON only, never written
                    if (modeName == "Write") prop.Writable = false;  // written only
                }
            }
            return prop;
        }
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
