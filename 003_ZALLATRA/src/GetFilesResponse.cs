/*
 * Listing result as a list of FInfo entries, where each entry's is_folder comes from its subclass.
 */
using System.Collections.Generic;

namespace ZALLATRA
{
    public class GetFilesResponse : IOutputUserData
    {
        public List<FInfo> file_folder_items { get; set; }
    }

    public class FInfo
    {
        public string name { get; set; }
        public string size { get; set; }
        public string location { get; set; }
        public string path { get; set; }
        public string created { get; set; }
        public string modified { get; set; }
        /// <summary>
        /// It is get-only with no setter body, so a plain FInfo always reports false; subclasses
        /// override it.
        /// </summary>
        public virtual bool is_folder { get; }
    }
}
