/*
 * Reply to an existence check, carrying one flag.
 */
using Newtonsoft.Json;

namespace ZALLATRA
{
    public class FileFolderExistResponse : IOutputUserData
    {
        /// <summary>
        /// Populate affects only reading, where a missing file_folder_exists becomes false; a false
        /// value is still written out.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool file_folder_exists { get; set; }
    }
}
