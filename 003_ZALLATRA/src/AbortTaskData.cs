/*
 * Two abort payloads. Each has a fixed, read-only type, CONFIG_ABORT or RECORD_ABORT. The config
 * one adds an action id and the record one an rpa record id.
 */
namespace ZALLATRA
{
    public class ConfigAbortData : IAbortTaskData
    {
        public string type => "CONFIG_ABORT";
        public string dms_unique_id { get; set; }
        public string action_id { get; set; }
        public string user_workflow_id { get; set; }
    }

    public class RecordAbortdata : IAbortTaskData
    {
        public string type => "RECORD_ABORT";
        public string dms_unique_id { get; set; }
        public string user_workflow_id { get; set; }
        public string rpa_record_id { get; set; }

    }
}
