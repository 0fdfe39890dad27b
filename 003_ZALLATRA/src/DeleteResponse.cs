/*
 * Delete result listing what was deleted as strings.
 */
using System.Collections.Generic;

namespace ZALLATRA
{
    public class DeleteResponse : IOutputUserData
    {
        public List<string> deleted_data { get; set; }
    }
}
