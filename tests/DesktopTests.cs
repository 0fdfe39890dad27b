using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The desktop jobs as far as they run off Windows (no UI Automation, no hooks): each ends with
    /// the code's own result, sent by the server stand-in to a registered agent (AgentServer).
    /// </summary>
    public class DesktopTests
    {
        /// <summary>A RUN whose task ids go 1, 2, ... in this order, each going on to the next even when it fails.</summary>
        static string Run(long session, params string[] steps) => TaskTests.Q("{'msg':{'opr':'RUN','uid':'U1','data':{'dms_unique_id':'D" + session + "','session_id':" + session
            + ",'user_zuid':'Z1','trans_id':'T" + session + "','trans_time':1700000000000,'locale':'en','fl_name':'Flow','op_threshold':500,'tasks':["
            + string.Join(",", steps.Select((step, i) => "{'task_id':" + (i + 1) + ",'is_starting_task':" + (i == 0 ? "true" : "false") + ",'next_task_id':["
                + (i + 1 < steps.Length ? (i + 2).ToString() : "") + "],'outputVariableName':'o" + (i + 1) + "','cont_on_error':true," + step + "}")) + "]}}}");

        /// <summary>A desktop step on an edit control of this app's window.</summary>
        static string Step(string type, string app, string userData = "", bool withWindow = true) => "'type':'" + type + "','rpa_config':{'c_user_data':{'wait_for_el':'2000'}"
            + (withWindow ? ",'win_config':{'app_path':'" + app + "','a_id':'15','program_name':'50004','name':'Text','c_name':'Edit','root_config':{'app_path':'" + app
                + "','program_name':'50032','name':'Untitled','c_name':'Notepad'}}" : "") + (userData.Length > 0 ? ",'win_user_data':{" + userData + "}" : "") + "}";

        [Fact]
        public void StepsOnAppsTheRunDidNotOpenEndWithTheirCodes()
        {
            using (var a = new AgentServer())
            {
                a.Register("bot");
                string app = a.S.P("apps") + "/none.exe";
                a.Send(Run(1001,
                    Step("checkExists", app),
                    Step("setText", app, "'set_text_value':'x'"),
                    Step("setText", app, "'set_text_value':'x'", false),
                    Step("openApp", app),
                    Step("closeApp", app),
                    Step("saveFile", app, "'f_path':'" + a.S.P("missing") + "','f_name':'a.txt'")));
                string reply = TaskTests.Frame(a, 60, "\"session_id\":1001", "\"is_completed\":true");
                Assert.Contains("\"status\":true,", TaskTests.Result(reply, 1));
                Assert.Contains("\"element_exists\":\"false\"", TaskTests.Result(reply, 1));
                Assert.Contains("\"error_code\":1003", TaskTests.Result(reply, 2));
                Assert.Contains("\"error_code\":1022", TaskTests.Result(reply, 3));
                Assert.Contains("\"error_code\":1004", TaskTests.Result(reply, 4));
                Assert.Contains("\"error_code\":1020", TaskTests.Result(reply, 5));
                Assert.Contains("\"error_code\":1301", TaskTests.Result(reply, 6));
            }
        }

        /// <summary>
        /// Needs the UI Automation back end to fail quietly where the tracker calls it outside its try.
        /// </summary>
        [Fact]
        public void CaptureAbortedAndRecordingStoppedAtOnceEndTheirCommands()
        {
            using (var a = new AgentServer())
            {
                a.Register("bot");
                a.Send(TaskTests.Q("{'msg':{'opr':'CONFIG','uid':'U1','data':{'dms_unique_id':'D7','action_id':'A1','type':'onClick','user_workflow_id':'W1','zuid':'Z1','app_list':[{'app_path':'/opt/app.exe'}]}}}"));
                // "Don't show again" closes the help tip, which starts the highlight; off Windows after
                // the tip that the mouse hook's library is missing.
                a.Click("Don't show again");
                a.Click("Ok");
                a.WaitAgentLog("[MouseTracker.MouseTrackerThread] :: Entry");
                a.Send(TaskTests.Q("{'msg':{'opr':'CONFIG_ABORT','data':{'dms_unique_id':'D7','action_id':'A1','user_workflow_id':'W1'}}}"));
                a.WaitAgentLog("CONFIG completed with error code 0.");
                a.WaitAgentLog("Exited while loop");
                a.Send(Run(2001, Step("checkExists", "/opt/app.exe")));
                TaskTests.Frame(a, 60, "\"session_id\":2001", "\"is_completed\":true");
                Assert.DoesNotContain(a.ServerLog.Split('\n'), l => (l.Contains(" WS frame ") || l.Contains(" WS binary ")) && l.Contains("\"D7\""));

                a.Send(TaskTests.Q("{'msg':{'opr':'RECORD','data':{'dms_unique_id':'D8','user_workflow_id':'W1','rpa_record_id':'R1','app_list':[{'app_path':'/opt/app.exe'}]}}}"));
                a.Click("Start");
                a.Click("Ok");
                a.WaitAgentLog("[ZALLATRAAutomation.StartRecording] :: Entry");
                a.Click("Stop");
                Assert.Contains("\"error_code\":1006", TaskTests.Frame(a, 60, "\"opr\":\"RECORD\"", "\"rpa_record_id\":\"R1\""));
                a.WaitAgentLog("RECORD completed with error code 0.");
                a.Send(Run(2002, Step("checkExists", "/opt/app.exe")));
                TaskTests.Frame(a, 60, "\"session_id\":2002", "\"is_completed\":true");
                Assert.False(a.Agent.HasExited);
            }
        }

        static string Trigger(string action, string type, string data) => TaskTests.Q("{'msg':{'opr':'TRIGGER','data':{'action':'" + action + "','type':'" + type
            + "','dms_unique_id':'D4','user_workflow_id':'W" + type + "','is_debug':false,'locale':'en','zuid':'Z1','" + type + "':{" + data + "}}}}");

        /// <summary>
        /// The process trigger, which cannot start off Windows, needs ProcessObserver not to build
        /// WMI's watcher there: a half-built one ends the agent when it is finalized.
        /// </summary>
        [Fact]
        public void HotkeyTriggerIsStoredAndRemovedAndAProcessTriggerLeavesTheAgentAlive()
        {
            using (var a = new AgentServer())
            {
                a.Register("bot");
                string db = Path.Combine(a.ConfigDir, "A1.db");
                a.Send(Trigger("CREATE", "hotkey", "'key':'k','key_modifiers':{'ctrl':true,'alt':true,'shift':false,'win':false},'block_hotkey':false"));
                AgentServer.Wait(() => AgentServer.Sql(db, "select workflow_id from trigger"), "Whotkey", 1, 30);
                a.Send(Trigger("DELETE", "hotkey", "'key':'k','key_modifiers':{'ctrl':true,'alt':true,'shift':false,'win':false},'block_hotkey':false"));
                a.WaitAgentLog("[TriggerTable.Delete] :: Entry");
                AgentServer.Wait(() => AgentServer.Sql(db, "select count(*) from trigger"), "0", 1, 30);

                a.Send(Trigger("CREATE", "process", "'process_key':'sleep','process_init':{'start':true,'stop':true}"));
                AgentServer.Wait(() => a.AgentLog, "[DesktopTriggerController.GetObserverAndStartObserving] :: Entry", 2, 30);
                // A big message, whose reading makes the garbage collector run and then its finalizers.
                a.Send(Run(3001, Step("checkExists", "/opt/app.exe", "'set_text_value':'" + new string('x', 4000000) + "'")));
                TaskTests.Frame(a, 60, "\"session_id\":3001", "\"is_completed\":true");
                Thread.Sleep(3000);
                a.Send(Run(3002, Step("checkExists", "/opt/app.exe")));
                TaskTests.Frame(a, 60, "\"session_id\":3002", "\"is_completed\":true");
                Assert.False(a.Agent.HasExited);
            }
        }

        [Fact]
        public void RunAsAdminStartSetsTheLayerAndRunAsUserRemovesIt()
        {
            var old = System.Diagnostics.Process.Start("sleep", "1");
            using (var a = new AgentServer("runAsAdmin " + old.Id))
            {
                // Mono's file registry: HKCU\Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers
                string values = Path.Combine(a.S.P("home"), ".mono/registry/CurrentUser/software/microsoft/windows nt/currentversion/appcompatflags/layers/values.xml");
                a.Register("bot");
                Assert.Contains("~ RUNASADMIN", File.ReadAllText(values));
                a.Tray(-3); // Run as user
                a.WaitAgentLog("RUNASADMIN layer removed.");
                Assert.DoesNotContain("~ RUNASADMIN", File.ReadAllText(values));
            }
        }
    }
}
