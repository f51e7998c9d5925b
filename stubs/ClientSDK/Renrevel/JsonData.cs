// Stand-ins for the maker's ClientSDK.Renrevel.JsonData and APICache (outside library, not to be had). JsonData keeps a
// piece of JSON as it came, to be read later as whatever type the game asks for. APICache is the base of a key/value
// store of API data (the game's LocalStorage is one).
using System;
using ClientSDK.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientSDK.Renrevel
{
    [JsonConverter(typeof(JsonDataConverter))]
    public class JsonData
    {
        internal JToken Token;

        public T Deserialize<T>()
        {
            return Token == null || Token.Type == JTokenType.Null ? default(T) : Token.ToObject<T>(Json.Serializer);
        }
    }

    class JsonDataConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) { return objectType == typeof(JsonData); }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return new JsonData { Token = JToken.Load(reader) };
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            (((JsonData)value).Token ?? JValue.CreateNull()).WriteTo(writer);
        }
    }

    public abstract class APICache { }
}
