using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// RUN sessions, EXEC_CTRL and pause/resume from the agent's start against the server stand-in
    /// (AgentServer): the messages go through its outbox, the answers are read from its log.
    /// </summary>
    public class FlowTests
    {
        static string Run(long session, string trans, params string[] tasks)
        {
            return "{\"msg\":{\"opr\":\"RUN\",\"uid\":\"U1\",\"data\":{\"dms_unique_id\":\"D" + session + "\",\"session_id\":" + session + ",\"user_zuid\":\"Z1\",\"trans_id\":\"" + trans
                + "\",\"trans_time\":1700000000000,\"locale\":\"en\",\"is_debug\":false,\"fl_name\":\"Flow " + trans + "\",\"op_threshold\":500,\"tasks\":[" + string.Join(",", tasks) + "]}}}";
        }

        /// <summary>A task on files_user_data; next is its next_task_id list, wait its d_after.</summary>
        static string Task(long id, string type, string files, string output = null, string next = "", bool contOnError = false, string wait = "0")
        {
            return "{\"task_id\":" + id + ",\"type\":\"" + type + "\",\"is_starting_task\":" + (id == 1 ? "true" : "false") + ",\"next_task_id\":[" + next + "],"
                + (output == null ? "" : "\"outputVariableName\":\"" + output + "\",") + "\"cont_on_error\":" + (contOnError ? "true" : "false")
                + ",\"rpa_config\":{\"c_user_data\":{\"wait_for_el\":\"5000\",\"d_before\":\"0\",\"d_after\":\"" + wait + "\",\"send_op\":\"yes\"},\"files_user_data\":" + files + "}}";
        }

        static string Folder(string parent, string name) => "{\"path\":[{\"value\":\"" + parent + "\",\"type\":2}]" + (name == null ? "" : ",\"fol_name\":\"" + name + "\"") + ",\"type\":\"folder\"}";

        /// <summary>The stand-in's log line of the frame the agent sent for this trans_id that holds text.</summary>
        static string Frame(AgentServer a, string trans, string text)
        {
            Regex frame = new Regex("WS (frame|binary) [^\\n]*\"trans_id\":\"" + trans + "\"[^\\n]*");
            for (int i = 0; i < 600; i++)
            {
                foreach (Match m in frame.Matches(a.ServerLog))
                {
                    if (m.Value.Contains(text))
                    {
                        return m.Value;
                    }
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("frame for " + trans + " with " + text);
        }

        /// <summary>Waits until this condition holds (60 s).</summary>
        static void WaitFor(Func<bool> condition, string what)
        {
            for (int i = 0; i < 600 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition(), "waited for: " + what);
        }

        static bool Viewable(string window) => AgentServer.Xdo("search --onlyvisible --name \"^" + window + "$\"").Trim().Length > 0;

        [Fact]
        public void SecondTaskReadsFirstTasksOutputVariable()
        {
            using (var a = new AgentServer())
            {
                a.Register("bot");
                string dir = a.S.P("work");
                Directory.CreateDirectory(dir);
                a.Send(Run(1001, "T1", Task(1, "filesCreateFolder", Folder(dir, "made"), "newDir", "2"),
                    Task(2, "filesCheckExists", Folder("${newDir.created_folder}", null), "hit")));

                string frame = Frame(a, "T1", "\"is_completed\":true");
                Assert.True(Directory.Exists(Path.Combine(dir, "made")));
                Assert.Contains("\"output\":{\"newDir\":{\"created_folder\":\"" + Path.Combine(dir, "made") + "\"}}", frame);
                Assert.Contains("\"task_id\":2,\"status\":true", frame);
                Assert.Contains("\"output\":{\"hit\":{\"file_folder_exists\":true}}", frame);
            }
        }

        [Fact]
        public void FailedTaskEndsFlowUnlessContOnErrorAndUnknownTypeGives1011()
        {
            using (var a = new AgentServer())
            {
                a.Register("bot");
                string dir = a.S.P("work");
                Directory.CreateDirectory(dir);
                // Task 1 lacks fol_name: its contract is invalid (1022).
                a.Send(Run(2001, "T2", Task(1, "filesCreateFolder", Folder(dir, null), null, "2"), Task(2, "filesCreateFolder", Folder(dir, "after1"))));
                a.Send(Run(2002, "T3", Task(1, "filesCreateFolder", Folder(dir, null), null, "2", true), Task(2, "filesCreateFolder", Folder(dir, "after2"))));
                a.Send(Run(2003, "T4", Task(1, "noSuchTask", Folder(dir, null))));

                string stopped = Frame(a, "T2", "\"is_completed\":true");
                Assert.Contains("\"task_id\":1,", stopped);
                Assert.Contains("\"error_code\":1022", stopped);
                Assert.DoesNotContain("\"task_id\":2", stopped);
                Assert.Contains("\"task_id\":2,\"status\":true", Frame(a, "T3", "\"is_completed\":true"));
                Assert.False(Directory.Exists(Path.Combine(dir, "after1")));
                Assert.True(Directory.Exists(Path.Combine(dir, "after2")));
                Assert.Contains("\"result\":{\"status\":\"error\",\"message\":\"Unknown task received.\",\"error_code\":1011}", Frame(a, "T4", "\"error_code\":1011"));
            }
        }

        [Fact]
        public void ExecCtrlStopsTheRunningSession()
        {
            using (var a = new AgentServer())
            {
                a.Register("bot");
                string dir = a.S.P("work");
                Directory.CreateDirectory(dir);
                a.Send(Run(3001, "T5", Task(1, "filesCreateFolder", Folder(dir, "first"), null, "2", false, "20000"), Task(2, "filesCreateFolder", Folder(dir, "second"))));
                WaitFor(() => Directory.Exists(Path.Combine(dir, "first")), "task 1");
                a.Send("{\"msg\":{\"opr\":\"EXEC_CTRL\",\"data\":{\"dms_unique_id\":\"D9\",\"data\":{\"trans_id\":[\"T5\"],\"status\":\"terminate\"}}}}");

                Assert.Contains("\"error_code\":1029", Frame(a, "T5", "\"error_code\":1029"));
                a.WaitAgentLog("Session 3001 stopped.");
                Assert.True(Directory.Exists(Path.Combine(dir, "first")));
                Assert.False(Directory.Exists(Path.Combine(dir, "second")));
            }
        }

        [Fact]
        public void ConfigAbortAndRecordAbortEndTheirCommand()
        {
            using (var a = new AgentServer())
            {
                a.Register("bot");
                a.Send("{\"msg\":{\"opr\":\"RECORD\",\"data\":{\"dms_unique_id\":\"D8\",\"user_workflow_id\":\"W1\",\"rpa_record_id\":\"R1\",\"app_list\":[{\"app_path\":\"C:\\\\Windows\\\\notepad.exe\"}]}}}");
                WaitFor(() => Viewable(" Evdeza RPA - Windows App Recorder"), "recorder");
                a.Send("{\"msg\":{\"opr\":\"RECORD_ABORT\",\"data\":{\"dms_unique_id\":\"D8\",\"user_workflow_id\":\"W1\",\"rpa_record_id\":\"R1\"}}}");
                WaitFor(() => !Viewable(" Evdeza RPA - Windows App Recorder"), "recorder closed");

                a.Send("{\"msg\":{\"opr\":\"CONFIG\",\"uid\":\"U1\",\"data\":{\"dms_unique_id\":\"D7\",\"action_id\":\"A1\",\"type\":\"browse\",\"user_workflow_id\":\"W1\",\"zuid\":\"Z1\",\"uid\":\"U1\",\"agent_browse\":{\"multiple\":false,\"browse_type\":2,\"check_protected\":false,\"ret_obj\":{}}}}}");
                WaitFor(() => Viewable("Browse for Folder"), "browse dialog");
                a.Send("{\"msg\":{\"opr\":\"CONFIG_ABORT\",\"data\":{\"dms_unique_id\":\"D7\",\"action_id\":\"A1\",\"user_workflow_id\":\"W1\"}}}");
                a.WaitAgentLog("CONFIG completed with error code 0."); // the dialog itself closes by user32 on Windows only

                string dir = a.S.P("work");
                a.Send(Run(5001, "T7", Task(1, "filesCreateFolder", Folder(dir, "next"))));
                Frame(a, "T7", "\"is_completed\":true");
                Assert.DoesNotContain("\"error_code\":1001", a.ServerLog);
            }
        }

        [Fact]
        public void PauseFromTrayHoldsRunsAcrossRestartUntilResumeAndNotifiesServer()
        {
            using (var a = new AgentServer())
            {
                a.Register("bot");
                a.Tray(1); // Pause flow execution
                a.Click("Pause");
                Assert.Contains("\"opr\":\"EXEC_CTRL\",\"data\":{\"status\":\"pause\",\"trans_id\":[],\"wflow_name\":[]}", a.WaitServerLog("\"status\":\"pause\""));
                WaitFor(() => Viewable("Executions have been paused"), "paused banner");

                // A session waiting at a restart is dropped (no runInNxtLaunch): agentExited.
                string dir = a.S.P("work");
                a.Send(Run(4000, "T8", Task(1, "filesCreateFolder", Folder(dir, "dropped"))));
                a.WaitAgentLog("Session 4000 stored.");
                Restart(a, 2);
                Assert.Contains("\"error_code\":1021", Frame(a, "T8", "\"result\":{"));
                WaitFor(() => Viewable("Executions have been paused"), "paused banner after restart");
                a.Send(Run(4001, "T6", Task(1, "filesCreateFolder", Folder(dir, "held"))));
                a.WaitAgentLog("Session 4001 stored.");
                Thread.Sleep(2000);
                Assert.False(Directory.Exists(Path.Combine(dir, "held")));

                a.Tray(1); // Resume flow execution
                a.Click("Resume");
                a.WaitServerLog("\"status\":\"resume\"");
                Frame(a, "T6", "\"is_completed\":true");
                Assert.True(Directory.Exists(Path.Combine(dir, "held")));
                Assert.False(Directory.Exists(Path.Combine(dir, "dropped")));
            }
        }

        static void Restart(AgentServer a, int connections)
        {
            a.Restart();
            WaitFor(() => Regex.Matches(a.AgentLog, "Connectivity status: Connected").Count == connections, "connection " + connections);
        }
    }
}
