/*
 * Defines the JSON shapes of messages exchanged with the DMS server and of the agent registration
 * and upgrade replies, and turns an incoming message into a typed payload. When a DMSMessage is
 * deserialized, its msg object goes through DataConverter. DataConverter fills Msg from the JSON,
 * reads msg.opr, and converts the raw data JObject into one concrete payload class. It stores that
 * payload in rpaData, genericData, abortData or triggerData and sets msg.type to match.
 * Serializing a Msg uses the same converter, which writes the non-null public properties and
 * strips null top-level entries from data. Most payload properties are snake_case and map to JSON
 * keys by their own names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using System.Collections;

namespace ZALLATRA
{
    #region Operations

    /// <summary>
    /// Wire values of msg.opr. DataConverter.ReadJson switches on them with an ordinal,
    /// case-sensitive string comparison, so an incoming opr must match these texts exactly.
    /// </summary>
    public class Operation
    {
        public const string Run = "RUN";
        public const string Config = "CONFIG";
        public const string Record = "RECORD";
        public const string Ping = "PING";
        public const string Upgrade = "UPGRADE_AGENT";
        public const string Delete = "DELETE_AGENT";
        /// <summary>
        /// Unknown, Browse and NotifyUpdate have no case in DataConverter.ReadJson, so such
        /// messages keep type Connection and get no typed payload.
        /// </summary>
        public const string Unknown = "UNKNOWN";
        public const string ConfigAbort = "CONFIG_ABORT";
        public const string RecordAbort = "RECORD_ABORT";
        public const string Trigger = "TRIGGER";
        public const string Browse = "BROWSE";
        public const string NotifyUpdate = "NOTIFY_UPDATE";
        public const string ExecutionControl = "EXEC_CTRL";
    }

    #endregion

    public class RegisterResponse
    {
        public Agent agent { get; set; }
        public int code { get; set; }
        public string message { get; set; }
    }
    public class AutoUpdateModel
    {
        public Agent agent { get; set; }
        public string url { get; set; }
        public string checkSum { get; set; }
    }

    public class Agent
    {
        public string minimum_support_version { get; set; }

        public string display_name { get; set; }

        public bool auto_upgrade { get; set; }

        public string latest_version { get; set; }

        public string status { get; set; }

        public string key { get; set; }

        public string id { get; set; }

        public string device_id { get; set; }

    }
    /// <summary>
    /// Top-level envelope. Only msg is routed through DataConverter; the other fields are plain
    /// strings matched by name.
    /// </summary>
    public class DMSMessage
    {
        public Msg msg { get; set; }
        public string? mtype { get; set; }
        public string? prd { get; set; }
        public string? seq { get; set; }
        public string? reason { get; set; }
        public string? block { get; set; }
    }
    public class BaseMsg
    {
        public string? opr { get; set; }
    }
    [JsonConverter(typeof(DataConverter))]  // Custom JSON converter which will create the proper Request objects
    public class Msg : BaseMsg
    {
        /// <summary>
        /// DataConverter.ReadJson fills at most one of these four typed views, chosen by opr, and
        /// the rest stay null. They are fields, not properties, so DataConverter.WriteJson, which
        /// reflects over properties only, does not write them.
        /// </summary>
        [JsonIgnore]
        [AliasLog(alias: "data")]
        public IRPAData? rpaData;

        [JsonIgnore]
        [AliasLog(alias: "data")]
        public IGenericTaskData? genericData;

        [JsonIgnore]
        [AliasLog(alias: "data")]
        public IAbortTaskData? abortData;

        [JsonIgnore]
        [AliasLog(alias: "data")]
        public ITriggerData? triggerData;

        [ObjectSerializerIgnore]
        public JObject? data { get; set; }    // Generic object which holds the JSON data
        public string? reason { get; set; }
        [JsonProperty(PropertyName = "x-dms-req-id")]
        public string? XDmsReqId { get; set; }   //Unique request id  - handled in request
        public string uid { get; set; }

        [MaskKey]
        public string? sid { get; set; }

        /// <summary>
        /// Never read from JSON. ReadJson sets it to Connection first and overwrites it for every
        /// recognized opr.
        /// </summary>
        [JsonIgnore]
        public MsgType type { get; set; }
    }

    // This code is added to serialize the values of  input 
    public class StringifyJSONInputValues : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        /// <summary>
        /// Lets a string property accept any JSON value. A string token comes back unchanged, and
        /// anything else is rendered as compact JSON text. For example, an input of {"a": [1, 2]}
        /// becomes the string {"a":[1,2]}, and a number 5 becomes "5".
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            if (token.Type == JTokenType.String)
                return token.Value<string>();

            return token.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Writes the value back as a JSON string, so an object that was read in as text is emitted
        /// quoted rather than expanded again.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            writer.WriteValue((string)value!);
        }
    }

    /// <summary>
    /// Bound to Msg by the JsonConverter attribute on that class; CanConvert accepts any type.
    /// </summary>
    class DataConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return true;
        }
        /// <summary>
        /// Populate fills the new Msg through its normal property contract rather than through this
        /// converter, so opr, data, uid and the rest are set before the switch. Every matched case
        /// converts the same data JObject into a concrete class. If opr matches but data is absent,
        /// the cast yields null and the ToObject call on it throws out of ReadJson.
        /// </summary>
        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            Msg msg = new Msg();
            serializer.Populate(reader, msg);
            msg.type = MsgType.Connection;

            // Routing: Config, Run, Record and ExecutionControl become RpaCommand; Ping, Upgrade
            // and Delete become GenericTask; the two abort operations become AbortTask; Trigger
            // becomes Trigger.
            switch (msg.opr)
            {
                case Operation.Config:
                    {
                        msg.type = MsgType.RpaCommand;
                        msg.rpaData = ((JToken)msg.data).ToObject<ConfigData>();

                        break;
                    }
                case Operation.Run:
                    {
                        msg.type = MsgType.RpaCommand;
                        msg.rpaData = ((JToken)msg.data).ToObject<RunData>();

                        // A missing bool deserializes as false, so the raw JSON is checked to tell
                        // an absent click_b_type from an explicit false. Example: a webTypeInto
                        // task whose web_user_data is {} gets click_b_type true, while one
                        // carrying "click_b_type": false keeps false.
                        try
                        {
                            var tasks = ((RunData)msg.rpaData).tasks;

                            for (int i = 0; i < tasks.Count; i++)
                            {
                                if (tasks[i].type == RPA_Events.webTypeInto)
                                {
                                    var clickBefType = msg.data?["tasks"]?[i]?["rpa_config"]?["web_user_data"]?.SelectToken("click_b_type");
                                    if (clickBefType == null)
                                    {
                                        tasks[i].rpa_config.web_user_data.click_b_type = true;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures in this defaulting pass, such as null tasks or a task
                            // without rpa_config, are logged and swallowed, so the message is
                            // still returned with the parsed RunData.
                            RPALogger.GetLogger().Exception("ZALLATRADataTypes.ReadJson", ex);
                        }
                        break;
                    }
                case Operation.Record:
                    {
                        msg.type = MsgType.RpaCommand;
                        msg.rpaData = ((JToken)msg.data).ToObject<RecordData>();
                        break;
                    }
                case Operation.Ping:
                    {
                        msg.type = MsgType.GenericTask;
                        msg.genericData = ((JToken)msg.data).ToObject<PingTaskData>();
                        break;
                    }
                case Operation.Upgrade:
                    {
                        msg.type = MsgType.GenericTask;
                        msg.genericData = ((JToken)msg.data).ToObject<UpgradeTaskData>();
                        break;
                    }
                case Operation.Delete:
                    {
                        msg.type = MsgType.GenericTask;
                        msg.genericData = ((JToken)msg.data).ToObject<DeleteTaskData>();
                        break;
                    }
                case Operation.ConfigAbort:
                    {
                        msg.type = MsgType.AbortTask;
                        msg.abortData = ((JToken)msg.data).ToObject<ConfigAbortData>();
                        break;
                    }
                case Operation.RecordAbort:
                    {
                        msg.type = MsgType.AbortTask;
                        msg.abortData = ((JToken)msg.data).ToObject<RecordAbortdata>();
                        break;
                    }
                case Operation.Trigger:
                    {
                        msg.type = MsgType.Trigger;
                        msg.triggerData = ((JToken)msg.data).ToObject<TriggerData>();
                        break;
                    }
                case Operation.ExecutionControl:
                    {
                        msg.type = MsgType.RpaCommand;
                        msg.rpaData = ((JToken)msg.data).ToObject<TerminateExecutionData>();
                        break;
                    }
            }

            return msg;
        }

        /// <summary>
        /// Reflects over the runtime type's public properties, including the inherited opr, and
        /// writes each non-null one. The name is the JsonProperty name if present, otherwise the
        /// property's own name, so XDmsReqId appears as x-dms-req-id. No other attribute on the
        /// properties is consulted here.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            PropertyInfo[] properties = value!.GetType().GetProperties();

            writer.WriteStartObject();
            foreach (PropertyInfo property in properties)
            {
                object? propValue = property.GetValue(value);
                if (propValue != null)
                {
                    writer.WritePropertyName(property.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName ?? property.Name);
                    if (propValue is JObject)
                    {
                        // RemoveNullProperties edits the JObject in place, so the data held by the
                        // Msg also loses those keys. The filtered object is written as raw compact
                        // JSON instead of passing through the serializer.
                        JObject? filteredJObject = RemoveNullProperties((JObject)propValue);
                        writer.WriteRawValue(filteredJObject!.ToString(Newtonsoft.Json.Formatting.None));
                    }
                    else
                    {
                        serializer.Serialize(writer, propValue);
                    }
                }
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes an object with one property per entry whose value is non-null, named by the key's
        /// ToString. Entries with null values are left out entirely rather than written as null.
        /// </summary>
        private void WriteDictionary(JsonWriter writer, IDictionary dictionary, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            foreach (DictionaryEntry entry in dictionary)
            {
                if (entry.Value != null)
                {
                    writer.WritePropertyName(entry.Key.ToString()!);
                    serializer.Serialize(writer, entry.Value);
                }
            }

            writer.WriteEndObject();
        }

        // Filter out the top-level null properties in the JObject
        private JObject RemoveNullProperties(JObject jObject)
        {
            // Only direct children are checked: {"a":1,"b":null,"c":{"d":null}} becomes
            // {"a":1,"c":{"d":null}}. ToList collects the matches first so that removing them does
            // not disturb the enumeration.
            foreach (var property in jObject.Properties().Where(p => p.Value.Type == JTokenType.Null).ToList())
            {
                property.Remove();
            }

            return jObject;
        }
    }

    #region Config Data Classes

    /// <summary>
    /// Reply shape for a config operation: opr echoes the request, and data carries the filled
    /// ConfigData, as PostConfig builds it.
    /// </summary>
    public class ConfigResponse : BaseMsg
    {
        public ConfigData? data { get; set; }
    }

    /// <summary>
    /// Per-technology settings sections. All of them are nullable, so a message can carry just the
    /// sections its task needs.
    /// </summary>
    public class RPAConfig
    {
        //Windows
        public WindowsConfig? win_config { get; set; }
        public UserData? win_user_data { get; set; }
        public CommonUserData? c_user_data { get; set; }

        //Web
        public WebConfig? web_config { get; set; }
        public WebUserData? web_user_data { get; set; }
        //Excel
        public ExcelConfig? excel_config { get; set; }
        public ExcelUserData? excel_user_data { get; set; }

        //Files Folder
        public FilesAndFoldersConfig? files_config { get; set; }
        public FileFolderUserData? files_user_data { get; set; }

        //Agent Browser

        public AgentBrowse? agent_browse { get; set; }

        //Document - Pdf 
        public ZALLATRA.PDFProcessing.DocumentConfig? pdf_config { get; set; }
        public ZALLATRA.PDFProcessing.PDFUserData? pdf_user_data { get; set; }

        //OCR
        public OcrUserData?  ocr_user_data { get; set; }
        
        public IDPUserData? idp_user_data { get; set; }
    }

    /// <summary>
    /// Combines the RPAConfig sections with the IRPAData identifiers. DataConverter builds it for
    /// Config messages, and PostConfig sends it back with img_cnt set and app_list cleared.
    /// </summary>
    public class ConfigData : RPAConfig, IRPAData
    {
        #region IRPAData

        public string? dms_unique_id { get; set; }
        public string? action_id { get; set; }
        public string? type { get; set; }
        public string? user_workflow_id { get; set; }
        public string? zuid { get; set; }

        #endregion

        public string? img_cnt { get; set; }
        public Dictionary<string, string>? img_cnt_obj { get; set; }
        public List<AppDetails>? app_list { get; set; }
        [MaskKey]
        public List<RecentFile>? rec_paths { get; set; }
        public string? excel_instance { get; set; }

        [MaskKey]
        public AdditionalInfo? adtnl_info { get; set; }

        public string? sub_type { get; set; }

        public bool is_multiple { get; set; }
        public string? uid { get; set; }

        public SubTypeReturnResponse? ret_obj { get; set; }
    }

    public class RecentFile
    {
        public string? value { get; set; }
        public string? password { get; set; }
    }

    public class AdditionalInfo
    {
        public OpenUserData? excel_open { get; set; }
        public RPAConfig? task_config { get; set; }
    }

    public class SubTypeReturnResponse
    {
        public string? sel_type { get; set; }
        public string? mod_idx { get; set; }
        public string? elem_name { get; set; }
        public RPAConfig? ret_value { get; set; }
        public Dictionary<string, object?>[]? arr_info { get; set; }
        public List<string>? replace_keys { get; set; }
    }

    #endregion

    #region Run Data Classes

    public class BaseData
    {
        public string? dms_unique_id { get; set; }
        public long session_id { get; set; }     // Instance id,  ZUId, Session id .., identifies a user conneted session,  
        public string? user_zuid { get; set; }
        public long trans_time { get; set; }
        public string? trans_id { get; set; }
        public string? locale { get; set; }
        public bool is_debug { get; set; }

        public string? fl_name { get; set; }
    }
    /// <summary>
    /// Built for Run messages. After deserializing it, ReadJson walks tasks to default click_b_type
    /// for webTypeInto entries.
    /// </summary>
    public class RunData : BaseData, IRPAData
    {
        public WindowsConfig? windows_config { get; set; } 
        public WebConfig? web_config { get; set; }
        public UserData? user_data { get; set; }
        public List<RunTaskData>? tasks { get; set; }
        public int op_threshold { get; set; }
    }
    #endregion
}
