using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The agent (bin/EvdezaRPAAgent.exe) started under mono on the test run's X display, with its
    /// own HOME; its windows are read with xwininfo and clicked with xdotool.
    /// </summary>
    public class AgentTests
    {
        static Process StartAgent(Sandbox s, string args = "")
        {
            s.Info.FileName = "mono";
            s.Info.Arguments = Path.Combine(Sandbox.Root, "bin", "EvdezaRPAAgent.exe") + " " + args;
            return Process.Start(s.Info);
        }

        static string Run(string file, string args)
        {
            var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        /// <summary>Waits for a window with this name and returns its line of `xwininfo -root -tree`.</summary>
        static string WaitWindow(string name)
        {
            for (int i = 0; i < 600; i++)
            {
                string line = Run("xwininfo", "-root -tree").Split('\n').FirstOrDefault(l => l.Contains("\"" + name + "\""));
                if (line != null)
                {
                    return line;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException(name);
        }

        static string WaitLog(Sandbox s, string text)
        {
            string log = "";
            for (int i = 0; i < 100 && !log.Contains(text); i++)
            {
                Thread.Sleep(100);
                log = s.Log("Evdeza", "RPAUpdaterLog0.txt");
            }
            return log;
        }

        [Fact]
        public void StartCreatesSettingsTrayAndRegisterWindowAndEmptyKeyShowsHint()
        {
            using (var s = new Sandbox())
            {
                Process agent = StartAgent(s);
                try
                {
                    WaitWindow("Evdeza RPA Agent - Register");
                    WaitWindow("Agent key");
                    string db = Path.Combine(s.P("home"), ".config", "Evdeza", "RPA", "ZALLATRASettings.db");
                    string settings = Run("sqlite3", db + " \"select settings_key || '=' || value from rpa_settings\"");
                    Assert.Contains("minimumSupportVersion=2.0.0", settings);
                    Assert.Equal(9, settings.Trim().Split('\n').Length);
                    Assert.Contains("[ZTrayApplicationContext.RedefineMenus] :: Entry", s.Log("Evdeza", "RPAUpdaterLog0.txt"));

                    // "Register agent" with an empty key: click the middle of the button.
                    Match m = Regex.Match(WaitWindow("Register agent"), @"(\d+)x(\d+)\+-?\d+\+-?\d+\s+\+(-?\d+)\+(-?\d+)");
                    int x = int.Parse(m.Groups[3].Value) + int.Parse(m.Groups[1].Value) / 2;
                    int y = int.Parse(m.Groups[4].Value) + int.Parse(m.Groups[2].Value) / 2;
                    Run("xdotool", "mousemove " + x + " " + y + " click 1");
                    Assert.Contains("Help tip: Copy and paste the agent installation key from your Evdeza RPA account.", WaitLog(s, "Help tip:"));
                }
                finally
                {
                    agent.Kill();
                    agent.WaitForExit();
                }
            }
        }
    }
}
