/*
 * JSON helpers built on Json.NET with default settings. Clone makes a deep copy by serializing and
 * deserializing into a new T, so only what Json.NET serializes survives the copy.
 */
using Newtonsoft.Json;

namespace GALVATRA.CompetitionSystem.BLL.Extension
{
    public static class ObjectExtension
    {
        public static string ToJson<T>(this T obj) where T : class
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T Clone<T>(this T obj) where T : class
        {
            var json = JsonConvert.SerializeObject(obj);
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
