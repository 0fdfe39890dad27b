/*
 * Shared request fields for file and folder work: source and destination BrowsePath arrays, two
 * names marked MaskKey, and two strings. The JsonIgnore properties turn those two strings into
 * enums, so only the raw strings travel through JSON.
 */
using Newtonsoft.Json;

namespace ZALLATRA
{
    public class FileFolderBase
    {
        public BrowsePath[] path { get; set; }
        public BrowsePath[] dest_path { get; set; }
        [MaskKey] public string f_name { get; set; }
        [MaskKey] public string fol_name { get; set; }
        public string type { get; set; }
        public string data_exists { get; set; }

        [JsonIgnore]
        public SourceType sourceType
        {
            get
            {
                // "file" gives File; anything else, including null or "folder", gives Folder.
                return type == FilesAndFolderConstants.file ? SourceType.File : SourceType.Folder;
            }
        }

        [JsonIgnore]
        public AlreadyExistBehaviour exist
        {
            get
            {
                // Checked in order, first "nothing" and then "auto"; every other value, such as
                // "replace", null or "skip", falls through to Replace.
                if (data_exists == FilesAndFolderConstants.nothing) return AlreadyExistBehaviour.DoNothing;
                if(data_exists == FilesAndFolderConstants.auto) return AlreadyExistBehaviour.AutoRename;
                return AlreadyExistBehaviour.Replace;
            }
        }
    }
}
