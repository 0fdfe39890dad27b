/*
 * File and folder entries of a listing. A folder holds child FInfo items, which forms a tree, and
 * CopyWith rebuilds a folder with new children.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZALLATRA
{
    class ZFileInfo : FInfo
    {
        /// <summary>
        /// Populate changes only reading; because the property is computed, it is always written as
        /// false.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public override bool is_folder { get { return false; } }
        public string extension { get; set; }
    }

    class ZFolderInfo : FInfo
    {
        public override bool is_folder { get { return true; } }
        public List<FInfo> sub_items { get; set; }

        /// <summary>
        /// Copies the six FInfo fields, while is_folder stays true through the override. The given
        /// list is stored as is rather than copied, so later edits to it show up in the copy.
        /// </summary>
        public ZFolderInfo CopyWith(List<FInfo> subItems)
        {
            return new ZFolderInfo()
            {
                name = this.name,
                size = this.size,
                location = this.location,
                created = this.created,
                modified = this.modified,
                path = this.path,
                sub_items = subItems
            };
        }
    }
}
