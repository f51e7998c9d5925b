// Stand-in for JsonFx.Json's JsonReader (outside library): reads through Newtonsoft.Json with JsonNameResolver's settings.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JsonFx.Json.Resolvers;

namespace JsonFx.Json
{
    public class JsonReader
    {
        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, JsonNameResolver.CreateSettings());
        }

        // Fills instance from a value already read (a dictionary of fields, a list...) and returns it.
        public static T CoerceType<T>(object value, T instance)
        {
            JsonSerializer serializer = JsonNameResolver.CreateSerializer();
            JToken token = JToken.FromObject(value, serializer);
            using (Newtonsoft.Json.JsonReader reader = token.CreateReader())
            {
                serializer.Populate(reader, instance);
            }
            return instance;
        }
    }
}
