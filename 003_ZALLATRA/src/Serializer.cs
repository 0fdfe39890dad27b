using Newtonsoft.Json;

namespace ZALLATRA
{
    /// <summary>
    /// JSON for everything the agent sends, stores and receives (server messages, database
    /// columns, client socket frames). RPAUtils.Serialize and RPAUtils.Deserialize hand on to this
    /// class. Enums are written as their numbers.
    /// </summary>
    static class Serializer
    {
        /// <summary>
        /// The defaults are Json.NET's own: nulls and default values are written.
        /// </summary>
        public static string Serialize(object obj, NullValueHandling nullValueHandling = NullValueHandling.Include, DefaultValueHandling defaultValueHandling = DefaultValueHandling.Include)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
                NullValueHandling = nullValueHandling,
                DefaultValueHandling = defaultValueHandling
            };
            return JsonConvert.SerializeObject(obj, settings);
        }

        /// <summary>
        /// Throws JsonException when the text is not JSON of that shape; an empty text gives the
        /// default of T.
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
