/*
 * Ping task payload. GenericMeta supplies the task name that type returns but that is not
 * serialized, and PingMeta adds a request id and a zf-rem-Id that defaults to empty.
 */
using Newtonsoft.Json;

namespace ZALLATRA;

public class GenericMeta
{
    public string task { get; set; }
}

public class PingTaskData : IGenericTaskData
{
    public PingMeta meta { get; set; } 

    [JsonIgnore]
    public string type
    {
        get
        {
            return meta.task;
        }
    }
}


public class PingMeta: GenericMeta
{
    public string requestId { get; set; }

    [JsonProperty("zf-rem-Id")]
    public string zfRemId { get; set; } = "";
}
