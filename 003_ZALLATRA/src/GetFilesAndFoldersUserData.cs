/*
 * Listing options: the JSON field "type" lands in lookup_type. Two computed JsonIgnore properties
 * turn lookup_type and get_type into enums, while op_info and inc_sub_folder pass through
 * unchanged.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZALLATRA
{
    public class GetFilesAndFoldersUserData
    {
        public List<string> op_info { get; set; }

        [JsonProperty("type")]
        public string lookup_type { get; set; }
        public string get_type { get; set; }
        public bool inc_sub_folder { get; set; }

        [JsonIgnore]
        public GetFilesType getType
        {
            // Only "all" gives All; null or any other string gives Specific.
            get { return get_type == FilesAndFolderConstants.all ? GetFilesType.All : GetFilesType.Specific; }
        }

        [JsonIgnore]
        public GetFilesSourceType sourceType
        {
            get
            {
                // "file" and "folder" each pick one kind; anything else, null included, gives
                // FileFolder, which covers both.
                if (lookup_type == FilesAndFolderConstants.file) return GetFilesSourceType.File;
                if (lookup_type == FilesAndFolderConstants.folder) return GetFilesSourceType.Folder;
                return GetFilesSourceType.FileFolder;
            }
        }
    }
}
