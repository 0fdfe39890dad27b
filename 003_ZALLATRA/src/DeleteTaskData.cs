/*
 * Delete task payload. Its type is read from meta.task and skipped by JSON serialization, and it
 * throws if meta is null.
 */
using Newtonsoft.Json;

namespace ZALLATRA
{
    public class DeleteTaskData : IGenericTaskData
    {
        public DeleteMeta meta { get; set; }

        [JsonIgnore]
        public string type
        {
            get
            {
                return meta.task;
            }
        }
    }
    public class DeleteMeta : GenericMeta
    {

    }
}
