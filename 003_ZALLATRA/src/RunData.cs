/*
 * Data carriers for run steps and recordings. A run task holds its RPAConfig, names an output
 * variable and refers to the following steps by id in next_task_id, with flags for continuing on
 * error and bulk tasks. Record data lists the apps involved and an is_completed flag that starts
 * false. A record task extends RPAConfig with an order starting at 0, a type and a file parameter.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ZALLATRA
{
    public class RunTaskData
    {
        public string server_delay { get; set; }
        public bool is_starting_task {  get; set; }
        public RPAConfig rpa_config { get; set; }
        public long task_id { get; set; }
        public string type { get; set; }
        public int moduleId { get; set; }
        public string outputVariableName { get; set; }
        public List<long> next_task_id { get; set; }
        public bool no_def_branch { get; set; }
       
        public bool cont_on_error { get; set; }

        public bool is_bulk_task {  get; set; }
        public RunTaskData() { }

    }
    public class RecordData:IRPAData
    {
        public List<AppDetails> app_list { get; set; }
        public string dms_unique_id { get; set; }
        public string user_workflow_id { get; set; }
        public string rpa_record_id { get; set; }
        public bool is_completed { get; set; } = false;
    }

    public class RecordTaskData : RPAConfig
    {
        public long order = 0;
        public string type { get; set; }
        public string file_param { get; set; }
        

    }
}
