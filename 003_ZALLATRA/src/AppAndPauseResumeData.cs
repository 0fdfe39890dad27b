/*
 * Plain data carriers for launching apps, for a running Process paired with its argument string,
 * and for server notifications. One notification is an error result tied to an agent id and opr.
 * The other is a pause or resume notice that applies one status to lists of transaction ids and
 * workflow names.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics;

namespace ZALLATRA
{
    public class AppDetails
    {
        public string app_path { get; set; }
        public string app_id { get; set; }
        public string appIdOrAppPath { get; set; }
        public string args { get; set; }
        public bool is_child_app { get; set; }


    }

    public class AppInfo
    {
        public Process process;
        public string args;
    }

   

    public class NotifyServer
    {
        public string agent_id { get; set; }
        public string opr { get; set; }
        public ErrorResult errorResult { get; set; }
    }

    public class NotifyPauseResumeToServer
    {
        public string opr { get; set; }
        public PauseResumeData data { get; set; }
    }

    public class PauseResumeData
    {
        public string status { get; set; }
        public List<string> trans_id { get; set; }
        public List<string> wflow_name { get; set; }
    }
}
