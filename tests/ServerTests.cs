using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The agent from its start against the server stand-in (AgentServer). Tray items are clicked by
    /// their place among the visible ones of a registered, connected agent: 0 Disconnect/Connect,
    /// 1 Pause, 2 Set/Edit proxy, 3 Unregister, 4 Prevent/Enable screen lock, ..., -2 Restart, -1 Exit.
    /// </summary>
    public class ServerTests
    {
        [Fact]
        public void RegisterPostsFormCreatesAgentDbAndConfigAndConnects()
        {
            using (var a = new AgentServer())
            {
                a.Register("bot1");
                string log = a.WaitServerLog("WS open");
                Assert.Contains("HTTP POST /api/agents/register", log);
                Assert.Contains("user_zuid=Z1&platform=", log);
                Assert.Contains("&type=RPA&display_name=bot1", log);
                string db = Path.Combine(a.ConfigDir, "A1.db");
                Assert.Equal("general_map run task trigger", AgentServer.Sql(db, "select group_concat(name, ' ') from (select name from sqlite_master where type='table' order by name)"));
                Assert.Contains("dynamic", AgentServer.Sql(db, "select settings_key from general_map"));
                Assert.Contains("akey=", File.ReadAllText(Path.Combine(a.ConfigDir, "agent.properties")));
                AgentServer.WaitWindow("The Agent 'bot1' is registered and connected to the server.");
            }
        }

        [Fact]
        public void RegisterRefusalsShowTheirTips()
        {
            var cases = new[]
            {
                new[] { "bad key", "SERVER_REGISTER_STATUS=ENABLED", "Agent installation key isn't in a proper format. Copy the key from your Evdeza RPA account and try again." },
                new[] { null, "SERVER_REGISTER_STATUS=DISABLED", "Agent registration failed due to server error. Please try again in a few minutes." },
                new[] { null, "SERVER_REGISTER_CODE=6519", "This agent key is already in use by another agent." },
                new[] { null, "SERVER_REGISTER_CODE=6520", "Registration failed because the agent information isn't available on the server. Please create a new agent from your RPA account and try again." },
            };
            foreach (string[] c in cases)
            {
                using (var a = new AgentServer("", c[1]))
                {
                    a.Register("bot1", c[0], false);
                    a.WaitAgentLog("Help tip: " + c[2]);
                    Assert.False(File.Exists(Path.Combine(a.ConfigDir, "A1.db")));
                }
            }
        }

        [Fact]
        public void RunAsAdminStartFillsTheRegisterWindow()
        {
            Process old = Process.Start("sleep", "1");
            using (var a = new AgentServer("runAsAdmin " + old.Id + " {KEY} bot2"))
            {
                a.Click("Register agent");
                a.Click("Proceed");
                a.WaitAgentLog("Connectivity status: Connected");
                Assert.Contains("display_name=bot2", a.ServerLog);
            }
        }

        [Fact]
        public void LinkConnectsPingsReconnectsAndFollowsTrayAndServerCodes()
        {
            using (var a = new AgentServer())
            {
                a.Register("bot1");
                a.WaitServerLog("WS ping");
                Assert.Contains("/dms?prd=RPA&zuid=D1&key=K1&config=16", a.ServerLog);
                a.Send("close");
                AgentServer.Wait(() => a.ServerLog, "WS open", 2, 40);
                a.Tray(0);
                a.WaitServerLog("WS close ");
                AgentServer.WaitWindow("Agent 'bot1' isn't connected to the server.");
                a.Tray(0);
                AgentServer.Wait(() => a.AgentLog, "Connectivity status: Connected", 3, 30);
                a.Send("{\"mtype\":\"6502\",\"prd\":\"RPA\"}");
                AgentServer.Wait(AgentServer.Tree, "\"Agent 'bot1' isn't connected to the server.\n\nReason: Agent is disabled.\"", 1, 30);
            }
        }

        [Fact]
        public void SameSessionReconnectCarriesSidAndUid()
        {
            using (var a = new AgentServer(null))
            {
                // In-process: the 25-minute timer's reconnect, on the agent's own singletons (its log in the sandbox).
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", a.S.P("xdg"));
                try
                {
                    Assembly agent = Assembly.LoadFrom(Path.Combine(Sandbox.Root, "bin", "EvdezaRPAAgent.exe"));
                    Type automation = agent.GetType("ZALLATRA.ZALLATRAAutomation"), connector = agent.GetType("ZALLATRA.WebSharpDMSConnector");
                    object config = Activator.CreateInstance(agent.GetType("ZALLATRA.RPA_Config"));
                    config.GetType().GetField("dms_url").SetValue(config, "ws://127.0.0.1:" + a.Port + "/dms");
                    config.GetType().GetField("https_url").SetValue(config, "http://127.0.0.1:" + a.Port);
                    config.GetType().GetField("agentKey").SetValue(config, "K1");
                    automation.GetField("rpaConfig").SetValue(automation.GetMethod("GetInstance").Invoke(null, null), config);
                    Type crypt = agent.GetType("ZALLATRA.CryptUtil");
                    automation.GetField("cryptUtilDynamic").SetValue(null, crypt.GetMethod("GetInstance").Invoke(null, new object[] { "k", 1 }));
                    object dms = connector.GetMethod("GetInstance").Invoke(null, null);
                    connector.GetMethod("SetSidAndUid").Invoke(dms, new object[] { "S1", "U1" });
                    connector.GetMethod("ConnectDMSWithSameSession").Invoke(dms, null);
                    a.WaitServerLog("/dms?i=S1&c=U1&key=K1");
                    connector.GetMethod("CloseDMS").Invoke(dms, null);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
                }
            }
        }

        [Fact]
        public void PingIsAnsweredWithItsMeta()
        {
            using (var a = new AgentServer())
            {
                a.Register("bot1");
                a.Send("{\"mtype\":\"1\",\"seq\":\"7\",\"msg\":{\"opr\":\"PING\",\"uid\":\"U1\",\"x-dms-req-id\":\"r7\",\"data\":{\"meta\":{\"task\":\"PING\",\"requestId\":\"q1\",\"zf-rem-Id\":\"z1\"}}}}");
                a.WaitServerLog("{\"success\":true,\"meta\":{\"requestId\":\"q1\",\"zf-rem-Id\":\"z1\",\"task\":\"PING\"}}");
            }
        }

        [Fact]
        public void UnregisterFromTrayTellsServerRemovesLocalDataAndExits()
        {
            using (var a = new AgentServer())
            {
                a.Register("bot1");
                a.Tray(3);
                a.Click("Unregister");
                a.WaitServerLog("HTTP PUT /api/agents/A1/uninstall");
                Assert.True(a.Agent.WaitForExit(30000));
                Assert.False(File.Exists(Path.Combine(a.ConfigDir, "A1.db")));
                Assert.DoesNotContain("akey=", File.ReadAllText(Path.Combine(a.ConfigDir, "agent.properties")));
            }
        }

        [Fact]
        public void UninstallStartUnregistersAndRemovesEverything()
        {
            using (var a = new AgentServer())
            {
                a.Register("bot1");
                a.Restart("uninstall");
                a.WaitServerLog("HTTP PUT /api/agents/A1/uninstall");
                Assert.True(a.Agent.WaitForExit(30000));
                Assert.Empty(Directory.GetFiles(a.ConfigDir));
            }
        }

        [Fact]
        public void DeleteAgentFromServerRemovesDataAndRestartsUnregistered()
        {
            using (var a = new AgentServer())
            {
                a.Register("bot1");
                a.Send("{\"msg\":{\"opr\":\"DELETE_AGENT\",\"data\":{\"meta\":{\"task\":\"DELETE_AGENT\"}}}}");
                Assert.True(a.Agent.WaitForExit(30000));
                a.WaitAgentLog("[Program.Main args] :: Postunregister");
                AgentServer.WaitWindow("Evdeza RPA Agent - Register");
                Assert.False(File.Exists(Path.Combine(a.ConfigDir, "A1.db")));
            }
        }

        [Fact]
        public void ProxyFromRegisterWindowIsSavedUsedKeptAndRemovedFromTray()
        {
            using (var a = new AgentServer())
            {
                // The stand-in itself is the proxy: it logs and refuses the WebSocket's CONNECT.
                a.Type("Agent name", "bot1");
                a.Type("Agent key", a.Key);
                a.Click("Set proxy");
                a.Type("Server", "127.0.0.1");
                a.Type("Port", a.Port.ToString());
                a.Click("Save");
                a.WaitAgentLog("[ProxyConfigForm.ApplyProxy] :: Entry"); // handed back to the register window
                Thread.Sleep(1000);
                a.Click("Register agent");
                a.Click("Proceed");
                a.WaitServerLog("HTTP CONNECT");
                Assert.Contains("prDet=", File.ReadAllText(Path.Combine(a.ConfigDir, "agent.properties")));
                a.Restart();
                int mark = AgentServer.Wait(() => a.ServerLog, "HTTP GET /api/agents/A1/autoupgradecheck", 2, 30).LastIndexOf("autoupgradecheck");
                AgentServer.Wait(() => a.ServerLog.Substring(mark), "HTTP CONNECT", 1, 30);
                a.Tray(2);
                a.Click("Remove proxy");
                a.WaitAgentLog("Connectivity status: Connected");
                Assert.DoesNotContain("prDet=", File.ReadAllText(Path.Combine(a.ConfigDir, "agent.properties")));
            }
        }

        [Fact]
        public void ScreenLockRestartAndExitFromTray()
        {
            using (var a = new AgentServer())
            {
                a.Register("bot1");
                a.Tray(4);
                a.Click("Continue");
                a.WaitAgentLog("Preventing screen lock and system sleep.");
                a.Tray(-2);
                Assert.True(a.Agent.WaitForExit(30000));
                a.WaitAgentLog("[Program.Main args] :: Postunregister");
                AgentServer.Wait(() => a.AgentLog, "Connectivity status: Connected", 2, 30);
                Assert.Equal(2, AgentServer.Count(a.AgentLog, "Preventing screen lock and system sleep."));
                a.Send("{\"msg\":{\"opr\":\"CONFIG\",\"uid\":\"U1\",\"data\":{\"dms_unique_id\":\"D2\",\"action_id\":\"A1\",\"type\":\"browse\",\"user_workflow_id\":\"W1\",\"zuid\":\"Z\",\"uid\":\"U1\",\"agent_browse\":{\"multiple\":false,\"browse_type\":1,\"check_protected\":true,\"ret_obj\":{}}}}}");
                a.WaitAgentLog("SystemDialog.ShowDialogAndCallBack");
                Thread.Sleep(2000);
                a.Tray(-1);
                a.WaitServerLog("\"message\":\"Operation is aborted as the agent was exited by user\",\"error_code\":1021}");
                a.WaitAgentLog("[ZTrayApplicationContext.ExitApp] :: Entry");
            }
        }
    }
}
