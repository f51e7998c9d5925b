// Stand-in for JsonFx.Json's data conventions (outside library), done as a Newtonsoft.Json contract resolver.
// Members: instance fields of any access (not compiler-made, not delegates) and properties that have a setter of any
// access or carry [JsonName]; [JsonIgnore] leaves a member out. A member's key is its [JsonName] or its own name;
// reading also accepts the name in snake_case ("HumanId" <- "human_id", as the server writes) and any letter case.
// [JsonName(name, Read)] reads the member from that name and never writes it; [JsonName(name, Write)] writes it under
// that name and reads it from its own or snake_case name.
// Enums are written by name; values read into `object` become Dictionary<string, object>, object[], int/long,
// double, string, bool or null, as JsonFx gives them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json.Resolvers
{
    /// <summary>
    /// Settings from CreateSettings put Instance in charge of every contract. CreateContract gives
    /// enums and nullable enums the enum converter, and gives PlainObjectConverter to `object` and
    /// to dictionaries and collections whose items are `object` or untyped. CreateProperties takes
    /// members from GetSerializableMembers, which walks from the type up through its bases, so a
    /// derived member hides a base one of the same name. It keeps the first property for each key,
    /// then adds ReadAliases as properties that are never written, skipping any name already taken.
    /// PlainObjectConverter never writes, and it turns integers that fit into int.
    /// </summary>
    public class JsonNameResolver : DefaultContractResolver
    {
        public static readonly JsonNameResolver Instance = new JsonNameResolver();

        static readonly SnakeCaseNamingStrategy s_snake = new SnakeCaseNamingStrategy();
        static readonly StringEnumConverter s_enums = new StringEnumConverter();
        static readonly PlainObjectConverter s_plain = new PlainObjectConverter();

        public static JsonSerializerSettings CreateSettings()
        {
            return new JsonSerializerSettings
            {
                ContractResolver = Instance,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                NullValueHandling = NullValueHandling.Ignore,
                DateParseHandling = DateParseHandling.None,
            };
        }

        public static JsonSerializer CreateSerializer()
        {
            return JsonSerializer.Create(CreateSettings());
        }

        protected override JsonContract CreateContract(Type objectType)
        {
            JsonContract contract = base.CreateContract(objectType);
            Type t = Nullable.GetUnderlyingType(objectType) ?? objectType;
            if (t.IsEnum)
                contract.Converter = s_enums;
            else if (objectType == typeof(object))
                contract.Converter = s_plain;
            var dict = contract as JsonDictionaryContract;
            var array = contract as JsonArrayContract;
            if ((dict != null && (dict.DictionaryValueType == null || dict.DictionaryValueType == typeof(object)))
                || (array != null && (array.CollectionItemType == null || array.CollectionItemType == typeof(object))))
                ((JsonContainerContract)contract).ItemConverter = s_plain;
            return contract;
        }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var members = new List<MemberInfo>();
            var names = new HashSet<string>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MemberInfo m in t.GetFields(flags).Cast<MemberInfo>().Concat(t.GetProperties(flags)))
                {
                    if (IsDataMember(m) && names.Add(m.Name))
                        members.Add(m);
                }
            }
            return members;
        }

        static bool IsDataMember(MemberInfo m)
        {
            if (m.IsDefined(typeof(JsonIgnoreAttribute), true) || m.IsDefined(typeof(CompilerGeneratedAttribute), false))
                return false;
            var field = m as FieldInfo;
            if (field != null)
                return !typeof(Delegate).IsAssignableFrom(field.FieldType) && m.Name.IndexOf('<') < 0;
            var prop = (PropertyInfo)m;
            if (!prop.CanRead || prop.GetIndexParameters().Length > 0)
                return false;
            return m.IsDefined(typeof(JsonNameAttribute), true) || (prop.GetGetMethod() != null && prop.GetSetMethod(true) != null);
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            List<MemberInfo> members = GetSerializableMembers(type);
            var result = new List<JsonProperty>();
            var taken = new HashSet<string>(StringComparer.Ordinal);
            foreach (MemberInfo m in members)
            {
                JsonProperty p = CreateProperty(m, memberSerialization);
                if (taken.Add(p.PropertyName))
                    result.Add(p);
            }
            // Other names a member is read from: never written.
            foreach (MemberInfo m in members)
            {
                foreach (string alias in ReadAliases(m))
                {
                    if (!taken.Add(alias))
                        continue;
                    JsonProperty a = CreateProperty(m, memberSerialization);
                    a.PropertyName = alias;
                    a.ShouldSerialize = o => false;
                    result.Add(a);
                }
            }
            return result;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty p = base.CreateProperty(member, memberSerialization);
            var name = member.GetCustomAttribute<JsonNameAttribute>(true);
            p.PropertyName = name != null ? name.Name : member.Name;
            p.Readable = true;
            var field = member as FieldInfo;
            p.Writable = field != null ? !field.IsInitOnly : ((PropertyInfo)member).GetSetMethod(true) != null;
            if (name != null && name.Mode == JsonNameAttribute.ReadWriteMode.Write)
                p.Writable = false;
            if (name != null && name.Mode == JsonNameAttribute.ReadWriteMode.Read)
                p.ShouldSerialize = o => false;
            return p;
        }

        static IEnumerable<string> ReadAliases(MemberInfo m)
        {
            var name = m.GetCustomAttribute<JsonNameAttribute>(true);
            if (name == null)
                yield return Snake(m.Name);
            else if (name.Mode == JsonNameAttribute.ReadWriteMode.Write)
            {
                yield return m.Name;
                yield return Snake(m.Name);
            }
        }

        static string Snake(string name)
        {
            return s_snake.GetPropertyName(name, false);
        }

        // Reads a value typed `object` as plain .NET values, the way JsonFx hands them out.
        class PlainObjectConverter : JsonConverter
        {
            public override bool CanWrite { get { return false; } }
            public override bool CanConvert(Type objectType) { return objectType == typeof(object); }

            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
            {
                serializer.Serialize(writer, value);
            }

            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                while (reader.TokenType == JsonToken.Comment)
                    reader.Read();
                switch (reader.TokenType)
                {
                    case JsonToken.StartObject:
                        var dict = new Dictionary<string, object>();
                        while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                        {
                            if (reader.TokenType == JsonToken.Comment)
                                continue;
                            string key = (string)reader.Value;
                            reader.Read();
                            dict[key] = ReadJson(reader, objectType, null, serializer);
                        }
                        return dict;
                    case JsonToken.StartArray:
                        var list = new List<object>();
                        while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                        {
                            if (reader.TokenType != JsonToken.Comment)
                                list.Add(ReadJson(reader, objectType, null, serializer));
                        }
                        return list.ToArray();
                    case JsonToken.Integer:
                        if (reader.Value is long)
                        {
                            long l = (long)reader.Value;
                            return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                        }
                        return reader.Value;
                    default:
                        return reader.Value;
                }
            }
        }
    }
}
