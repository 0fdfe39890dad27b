/*
 * Upgrade task payload. Type comes from meta.task and is not serialized, the payload carries a
 * url, and UpgradeMeta adds a request id, a zf-rem-Id that defaults to empty, and zuid.
 */
using Newtonsoft.Json;

namespace ZALLATRA;

public class UpgradeTaskData : IGenericTaskData
{
    public UpgradeMeta meta { get; set; }
    public UpgradePayload payload { get; set; }

    [JsonIgnore]
    public string type
    {
        get
        {
            return meta.task;
        }
    }
}

public class UpgradePayload
{
    public string url { get; set; }
}

public class UpgradeMeta: GenericMeta
{
    public string requestId { get; set; }
    [JsonProperty("zf-rem-Id")]
    public string zfRemId { get; set; } = "";
    public string zuid { get; set; }
}
