using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>Self-update (AgentUpdater) from the agent's start against the server stand-in (AgentServer).</summary>
    public class UpdateTests
    {
        [Fact]
        public void UpgradeAgentAcksDownloadsStartsUpdaterAndRelaunchPostsAgentUpgraded()
        {
            string pkg = Package();
            // The stand-in's latest version is this build's: the check finds it up to date, and
            // the relaunch after the (stand-in) install counts as upgraded.
            using (var a = new AgentServer("", "SERVER_UPDATE_FILE=" + pkg, "SERVER_LATEST_VERSION=2.3.1"))
            {
                try
                {
                    a.S.Info.EnvironmentVariables["TMPDIR"] = a.S.Dir; // 001's pipe: no server of another run
                    a.S.Info.EnvironmentVariables["MSIEXEC_ARGS_FILE"] = a.S.P("msi");
                    a.Restart();
                    a.Register("bot");
                    a.WaitAgentLog("Your agent is Up to Date"); // the check gave the checksum
                    a.Send("{\"msg\":{\"opr\":\"UPGRADE_AGENT\",\"data\":{\"meta\":{\"task\":\"UPGRADE_AGENT\",\"requestId\":\"q2\",\"zuid\":\"Z1\"},"
                        + "\"payload\":{\"url\":\"http://127.0.0.1:" + a.Port + "/update/EvdezaRPAAgent.msi\"}}}}");

                    Assert.True(a.Agent.WaitForExit(30000));
                    string log = a.WaitServerLog("executedtasks/AGENT_UPGRADED", 60);
                    Assert.Contains("GET /update/EvdezaRPAAgent.msi", log);
                    // Acknowledged before the download: the agent's log orders the two (the stand-in logs them on two threads).
                    string agentLog = a.AgentLog;
                    int ack = agentLog.IndexOf("DMS Message:{\"success\":true,\"meta\":{\"requestId\":\"q2\"");
                    Assert.InRange(ack, 0, agentLog.IndexOf("Update download started :"));
                    string upd = Path.Combine(a.S.P("home"), ".config", "Evdeza", "RPAAgent", "update");
                    Assert.True(File.Exists(Path.Combine(upd, "RPAAgentUpdater.exe")));
                    Assert.Equal("/i " + upd + "/\\EvdezaRPAAgent.msi /passive /log " + upd + "/\\install.log", File.ReadAllLines(a.S.P("msi"))[0]);
                    Assert.Contains("argument: update", a.S.Log("Zoho", "RPAUninstallAgentLauncherLog0.txt"));
                    Assert.Contains("body: {\"payload\":{\"version\":\"2.3.1\",\"zuid\":\"Z1\"},\"meta\":{}}", a.WaitServerLog("\"meta\":{}}"));
                    Assert.Contains("[Program.Main arg count:6]", a.AgentLog);
                }
                finally
                {
                    KillRelaunchedAgent(a.S);
                    Directory.Delete(Path.GetDirectoryName(pkg), true);
                }
            }
        }

        [Fact]
        public void BelowMinimumBlocksLinkAndChecksumMismatchShowsUpdateFailed()
        {
            string pkg = Package();
            using (var a = new AgentServer("", "SERVER_UPDATE_FILE=" + pkg, "SERVER_LATEST_VERSION=2.4.0", "SERVER_MIN_VERSION=2.4.0", "SERVER_CHECKSUM=00"))
            {
                try
                {
                    a.Register("bot", waitConnected: false);
                    a.WaitAgentLog("Connectivity status: BelowMinimumVersion");
                    a.Restart(); // the stored minimum now stops the link before it opens
                    a.WaitAgentLog("DMS will not be connected as agent has lesser version");
                    int opened = Regex.Matches(a.ServerLog, "WS open").Count;
                    WaitUpdateButton("89x34"); // the status window's

                    Match tip = WaitUpdateButton("100x38"); // the mandatory-update tip's
                    AgentServer.Xdo("mousemove " + (int.Parse(tip.Groups[1].Value) + 50) + " " + (int.Parse(tip.Groups[2].Value) + 19) + " click 1");
                    AgentServer.WaitWindow("Evdeza RPA Agent - Update failed");
                    AgentServer.WaitWindow("Failed to update Evdeza RPA Agent. Please try again.");
                    Assert.Contains("Checksum value has mismatch", a.AgentLog);
                    Assert.Equal(opened, Regex.Matches(a.ServerLog, "WS open").Count);
                }
                finally
                {
                    Directory.Delete(Path.GetDirectoryName(pkg), true);
                }
            }
        }

        /// <summary>The file the stand-in serves, under the name the agent's updater runs.</summary>
        static string Package()
        {
            string dir = Path.Combine(Path.GetTempPath(), "update-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "EvdezaRPAAgent.msi"), "package");
            return Path.Combine(dir, "EvdezaRPAAgent.msi");
        }

        /// <summary>A window "Update" of this size; groups 1 and 2 are its screen position.</summary>
        static Match WaitUpdateButton(string size)
        {
            Match m = Match.Empty;
            for (int i = 0; i < 300 && !m.Success; i++)
            {
                m = Regex.Match(AgentServer.Tree(), "\"Update\": \\(\\)  " + size + "\\+-?\\d+\\+-?\\d+\\s+\\+(-?\\d+)\\+(-?\\d+)");
                Thread.Sleep(100);
            }
            Assert.True(m.Success, "no Update button " + size);
            return m;
        }

        /// <summary>The agent 001 started again: found by this sandbox's HOME in its environment.</summary>
        static void KillRelaunchedAgent(Sandbox s)
        {
            foreach (string dir in Directory.GetDirectories("/proc").Where(d => Path.GetFileName(d).All(char.IsDigit)))
            {
                try
                {
                    if (File.ReadAllText(dir + "/environ").Split('\0').Contains("HOME=" + s.P("home")) && File.ReadAllText(dir + "/cmdline").Contains("EvdezaRPAAgent.exe"))
                    {
                        Process p = Process.GetProcessById(int.Parse(Path.GetFileName(dir)));
                        p.Kill();
                        p.WaitForExit();
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
