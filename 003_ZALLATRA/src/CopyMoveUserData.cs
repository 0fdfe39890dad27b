/*
 * Copy or move options read from JSON, where the operation property turns opr into a
 * CopyMoveOperation and is kept out of JSON.
 */
using Newtonsoft.Json;

namespace ZALLATRA
{
    public class CopyMoveUserData
    {
        public string opr { get; set; }
        public bool include_sub { get; set; }

        [JsonIgnore]
        public CopyMoveOperation operation
        {
            get
            {
                // Only the exact string "copy" gives Copy; null, "Move", "move" or any other value
                // gives Move.
                return opr == "copy" ? CopyMoveOperation.Copy : CopyMoveOperation.Move;
            }
        }
    }
}
