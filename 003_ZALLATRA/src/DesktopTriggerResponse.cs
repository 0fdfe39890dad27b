/*
 * Shapes of the TRIGGER messages sent to the server: an envelope holding opr and data, where data
 * is either the fired trigger's details with trigger_info, or error data with an ErrorResult and
 * the DMS id.
 */
namespace ZALLATRA
{
	class TriggerResponse
	{
		public string opr { get; set; }
		public ITriggerResponse data { get; set; }
	}

	class TriggerResponseData : ITriggerResponse
	{
		public string user_workflow_id { get; set; }
		public string agent_id { get; set; }
		public object trigger_info { get; set; }
		public bool is_debug { get; set; }
		public string locale { get; set; }
		public string zuid { get; set; }
	}

	class TriggerErrorData : ITriggerResponse, IRPAErrorData
	{
		public string user_workflow_id { get; set; }
		public string agent_id { get; set; }
		public bool is_debug { get; set; }
		public string locale { get; set; }
		public string zuid { get; set; }
		public string dms_unique_id { get; set; }
		public ErrorResult result { get; set; }
	}
}
