/*
 * String values that the user-data properties compare their JSON fields against, grouped by field,
 * plus an empty config class. Being const, the values are compiled into any code that uses them.
 */
namespace ZALLATRA
{
    public class FilesAndFolderConstants
    {
        /// <summary>
        /// These are get_type values: only "all" is compared, and "specific" matches the fallback.
        /// </summary>
        public const string all = "all";
        public const string specific = "specific";

        public const string name = "name";
        public const string size = "size";
        public const string path = "path";
        public const string location = "location";
        public const string created = "created";
        public const string modified = "modified";
        public const string extension = "extension";

        /// <summary>
        /// These are data_exists values for FileFolderBase.exist, where "replace" matches the
        /// fallback branch.
        /// </summary>
        public const string nothing = "nothing";
        public const string auto = "auto";
        public const string replace = "replace";

        public const string file = "file";
        public const string folder = "folder";

        public const string copy = "copy";
        public const string move = "move";

        /// <summary>
        /// These are comp values, which ZipUserData maps to Deflater levels.
        /// </summary>
        public const string none = "none";
        public const string low = "low";
        public const string normal = "normal";
        public const string high = "high";
    }

    /// <summary>
    /// Has no members.
    /// </summary>
    public class FilesAndFoldersConfig 
    {
    }
}
