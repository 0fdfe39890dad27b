/*
 * Data classes for JSON user data: browse path arrays and an AI text request whose read mode and
 * prompt use DefaultValueHandling.Populate.
 */
using Newtonsoft.Json;

namespace ZALLATRA
{
    public class IDPUserData
    {
        public BrowsePath[] path { get; set; }
        public BrowsePath[] exec_path { get; set; }
        public GetTextUserDataUsingAI get_text { get; set; }
    }
    public class GetTextUserDataUsingAI
    {
        /// <summary>
        /// Populate gives r_mode and prompt their default values when the JSON omits them.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public ReadMode r_mode { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public string prompt { get; set; }
    }
}
