using Newtonsoft.Json;
using System.Collections.Generic;

namespace ZALLATRA
{
    /// <summary>
    /// Response to execute_task
    /// </summary>
    public class ZALLATRAResponse
    {
        /// <summary>
        /// (E.g. login_page, agent_info, config_def, etc.)
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// status => success or failure
        /// </summary>

        public string status { get; set; }
        /// <summary>
        /// status_code = somethin_success or something_failure
        /// </summary>
        public string code { get; set; }
        public Dictionary<string, object> info { get; set; }
        public string response { get; set; }


    }
    public class Credential
    {
        public string access_token { get; set; }
        public int expires_in_sec { get; set; }
        public string api_domain { get; set; }
        public string token_type { get; set; }
        public int expires_in { get; set; }
        public string g_ti { get; set; }
        public string error { get; set; }
    }

    public class ProxyInfo
    {
        /// <summary>
        /// Public fields, not properties; password is held in plain text in memory.
        /// </summary>
        public string server, port, username, password;
    }


    public class RunTaskResponse
    {
        /// <summary>
        /// ID for which the task was completed
        /// </summary>
        public long task_id { get; set; }

        /// <summary>
        /// (true || false)
        /// </summary>
        [JsonProperty("status", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool status { get; set; }
        /// <summary>
        /// message reported from the agent
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string message { get; set; }
        /// <summary>
        /// A zero duration is left out of the JSON because 0 is the default value.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public long duration { get; set; } = 0;
        /// <summary>
        /// To be sent to server if task failed
        /// </summary>
        public ErrorCode error_code { get; set; } = ErrorCode.none;
        /// <summary>
        /// Output values are meant to be masked in logs; only string values can be masked.
        /// </summary>
        [MaskKey]
        public Dictionary<string, object> output { get; set; }
        /// <summary>
        /// Stays false unless set, which marks that output was cut short.
        /// </summary>
        public bool is_op_truncated { get; set; } = false;
        /// <summary>
        /// Written to the wire as null when no file was produced.
        /// </summary>
        public string file_name { get; set; } // set if output contains array or string type
    }

    public class RPAError
    {
        public string opr { get; set; }
        /// <summary>
        /// Typed as an interface, so the concrete type is not known from JSON alone when reading.
        /// </summary>
        public IRPAErrorData data { get; set; }

    }
    public class ErrorResult
    {
        public string status {  get; set; }
        public string message { get; set; }    
        public int error_code { get; set; } 
    }

    /// <summary>
    /// These types pair existing run, record or config data with an ErrorResult so one error
    /// message can be built from each.
    /// </summary>
    public class ConfigErrorData: ConfigData, IRPAErrorData, IRPAData
    {
        public ErrorResult result { get; set; }
    }

    public class RunErrorData : RunData, IRPAErrorData, IRPAData
    {
        public ErrorResult result { get; set; }
    }

    public class RecordErrorData : RecordData, IRPAErrorData, IRPAData
    {
        public ErrorResult result { get; set; }
    }
}
