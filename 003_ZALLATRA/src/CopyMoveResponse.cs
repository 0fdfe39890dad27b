/*
 * Copy or move result: a list of strings returned as IOutputUserData.
 */
using System.Collections.Generic;

namespace ZALLATRA
{
    public class CopyMoveResponse : IOutputUserData
    {
        public List<string> copy_move_data { get; set; }
    }
}
