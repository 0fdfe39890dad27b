using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The server stand-in (stubs/server/bin/Server.exe) on a free loopback port with its log and outbox
    /// in a sandbox, a key it minted, and the agent (bin/EvdezaRPAAgent.exe) with the sandbox HOME on the
    /// test run's X display (with a tray host). Agent args may hold {KEY} (null: no agent); env entries
    /// "NAME=value" go to the stand-in.
    /// </summary>
    public class AgentServer : IDisposable
    {
        public readonly Sandbox S = new Sandbox();
        public readonly int Port;
        public readonly string Key;
        public Process Agent;
        readonly Process server;
        Process tray;
        int sent;

        public AgentServer(string args = "", params string[] env)
        {
            // A start that fails still ends what it started.
            try
            {
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                Port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                Directory.CreateDirectory(S.P("outbox"));
                string exe = Path.Combine(Sandbox.Root, "stubs", "server", "bin", "Server.exe");
                var info = new ProcessStartInfo("mono", exe + " " + Port) { UseShellExecute = false, RedirectStandardOutput = true };
                info.EnvironmentVariables["SERVER_LOG"] = S.P("server.log");
                info.EnvironmentVariables["SERVER_OUTBOX"] = S.P("outbox");
                foreach (string e in env)
                {
                    info.EnvironmentVariables[e.Substring(0, e.IndexOf('='))] = e.Substring(e.IndexOf('=') + 1);
                }
                server = Process.Start(info);
                server.BeginOutputReadLine();
                WaitServerLog("listening on");
                info.Arguments = exe + " mintkey " + Port;
                Key = Run(info).Trim();
                // A tray host (Debian's trayer) on the X display, so the agent's tray icon and menu can be clicked.
                // Under load it may fail to open the display: it is started again then.
                for (int tries = 0; tries < 3 && (tray == null || tray.HasExited); tries++)
                {
                    tray = Process.Start(new ProcessStartInfo("trayer", "--edge top --align left --widthtype pixel --width 100 --heighttype pixel --height 24") { UseShellExecute = false, RedirectStandardError = true });
                    tray.ErrorDataReceived += (o, e) => Console.Error.Write(e.Data == null ? "" : "trayer: " + e.Data + "\n");
                    tray.BeginErrorReadLine();
                    for (int i = 0; i < 600 && !tray.HasExited && !Tree().Contains("\"panel\""); i++)
                    {
                        Thread.Sleep(100);
                    }
                }
                WaitWindow("panel");
                if (args != null)
                {
                    StartAgent(args);
                }
            }
            catch (Exception)
            {
                Dispose();
                throw;
            }
        }

        public string AgentLog => File.Exists(LogPath) ? File.ReadAllText(LogPath) : "";
        public string ServerLog => File.Exists(S.P("server.log")) ? File.ReadAllText(S.P("server.log")) : "";
        public string ConfigDir => Path.Combine(S.P("home"), ".config", "Evdeza", "RPA");
        string LogPath => Path.Combine(S.P("home"), ".config", "Evdeza", "RPAAgent", "logs", "Other logs", "RPAUpdaterLog0.txt");

        public void StartAgent(string args = "")
        {
            S.Info.FileName = "mono";
            S.Info.Arguments = Path.Combine(Sandbox.Root, "bin", "EvdezaRPAAgent.exe") + " " + args.Replace("{KEY}", Key);
            Agent = Process.Start(S.Info);
        }

        /// <summary>Kills the agent and starts it again (its log keeps growing).</summary>
        public void Restart(string args = "")
        {
            Kill(Agent);
            StartAgent(args);
        }

        /// <summary>
        /// Types name and key into the register window and presses Register agent, then with the minted
        /// key Proceed (the auto-update confirmation); waits for Connected unless told not to.
        /// </summary>
        public void Register(string name, string key = null, bool waitConnected = true)
        {
            Type("Agent name", name);
            Type("Agent key", key ?? Key);
            Click("Register agent");
            if (key == null)
            {
                Click("Proceed");
            }
            if (waitConnected)
            {
                WaitAgentLog("Connectivity status: Connected");
            }
        }

        /// <summary>Clicks the middle of the window with this name, once it stays in place.</summary>
        public void Click(string window)
        {
            string line, last = null;
            while ((line = WaitWindow(window)) != last)
            {
                last = line;
                Thread.Sleep(300);
            }
            Match m = Geometry(line);
            Xdo("mousemove " + (Num(m, 3) + Num(m, 1) / 2) + " " + (Num(m, 4) + Num(m, 2) / 2) + " click 1");
        }

        /// <summary>Clicks the tray menu's visible item at this index (negative: from the end; items are 19 px high).</summary>
        public void Tray(int index)
        {
            Match m = Geometry(WaitWindow("panel"));
            Xdo("mousemove " + (Num(m, 3) + 12) + " " + (Num(m, 4) + 12) + " click 3");
            string popup = null;
            Wait(() => popup = Tree().Split('\n').Where(l => l.Contains("\"Menu PopUp\""))
                .FirstOrDefault(l => Run(new ProcessStartInfo("xwininfo", "-id " + l.Trim().Split(' ')[0])).Contains("IsViewable")) ?? "", "Menu PopUp", 1, 30);
            // Under load the menu may still be laid out: read its geometry once it stays the same.
            for (string last = null; popup != last; Thread.Sleep(300))
            {
                last = popup;
                popup = Tree().Split('\n').FirstOrDefault(l => l.StartsWith(last.Split('"')[0])) ?? last;
            }
            m = Geometry(popup);
            int i = index < 0 ? (Num(m, 2) - 6) / 19 + index : index;
            Xdo("mousemove " + (Num(m, 3) + 30) + " " + (Num(m, 4) + 12 + 19 * i));
            Thread.Sleep(300);
            Xdo("click 1");
        }

        /// <summary>Drops a message into the stand-in's outbox; it goes to every WebSocket session.</summary>
        public void Send(string json)
        {
            string tmp = S.P("msg.tmp");
            File.WriteAllText(tmp, json);
            File.Move(tmp, Path.Combine(S.P("outbox"), (++sent).ToString("D4") + (json == "close" ? ".close" : ".json")));
        }

        public string WaitServerLog(string text, int seconds = 30) => Wait(() => ServerLog, text, 1, seconds);

        public string WaitAgentLog(string text, int seconds = 30) => Wait(() => AgentLog, text, 1, seconds);

        /// <summary>The line of `xwininfo -root -tree` of a window with this name, once it shows.</summary>
        public static string WaitWindow(string name, int seconds = 60)
        {
            string line = null;
            Wait(() => line = Tree().Split('\n').FirstOrDefault(l => l.Contains("\"" + name + "\"")) ?? "", "\"" + name + "\"", 1, seconds);
            return line;
        }

        /// <summary>Gives the window with this name the focus a second after it shows (Mono's dialogs take keys a moment later).</summary>
        public static void Focus(string name)
        {
            string line = WaitWindow(name);
            Thread.Sleep(1000);
            Xdo("windowfocus --sync " + line.Trim().Split(' ')[0]);
        }

        /// <summary>`xwininfo -root -tree`: every window with its name (names may run over lines).</summary>
        public static string Tree() => Run(new ProcessStartInfo("xwininfo", "-root -tree"));

        /// <summary>Waits until the text read holds this text so many times.</summary>
        public static string Wait(Func<string> read, string text, int times, int seconds)
        {
            string s = read();
            for (int i = 0; i < seconds * 10 && Count(s, text) < times; i++)
            {
                Thread.Sleep(100);
                s = read();
            }
            Assert.True(Count(s, text) >= times, "waited for " + times + " times: " + text);
            return s;
        }

        /// <summary>The trimmed output of sqlite3 for this query.</summary>
        public static string Sql(string db, string query) => Run(new ProcessStartInfo("sqlite3", db + " \"" + query + "\"")).Trim();

        public static int Count(string s, string text) => Regex.Matches(s, Regex.Escape(text)).Count;

        static Match Geometry(string line) => Regex.Match(line, @"(\d+)x(\d+)\+-?\d+\+-?\d+\s+\+(-?\d+)\+(-?\d+)");

        static int Num(Match m, int g) => int.Parse(m.Groups[g].Value);

        /// <summary>Types into the text box under this label (text boxes have no name), after focusing its window.</summary>
        public void Type(string label, string text)
        {
            string line = WaitWindow(label);
            string top = line.Trim().Split(' ')[0], info;
            while (!(info = Run(new ProcessStartInfo("xwininfo", "-children -id " + top))).Contains("(the root window)"))
            {
                top = Regex.Match(info, @"Parent window id: (0x[0-9a-f]+)").Groups[1].Value;
            }
            Wait(() => Run(new ProcessStartInfo("xwininfo", "-id " + top)), "IsViewable", 1, 30);
            Xdo("windowfocus --sync " + top);
            Thread.Sleep(500);
            Match m = Geometry(WaitWindow(label));
            Xdo("mousemove " + (Num(m, 3) + 20) + " " + (Num(m, 4) + 30) + " click 1");
            Thread.Sleep(1000);
            Xdo("type --delay 5 \"" + text + "\"");
        }

        public static string Xdo(string args) => Run(new ProcessStartInfo("xdotool", args));

        public static string Run(ProcessStartInfo info)
        {
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            var p = Process.Start(info);
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        static void Kill(Process p)
        {
            try
            {
                p.Kill();
                p.WaitForExit();
            }
            catch (Exception)
            {
                // Already gone.
            }
        }

        /// <summary>Ends the stand-in, the tray host and every process with the sandbox HOME (agents restarted by 002 too).</summary>
        public void Dispose()
        {
            // grep, not File.ReadAllText: Mono prints an error line for each /proc entry it may not read.
            // Again while any is left: a browser may start a child meanwhile.
            string ours;
            for (int round = 0; round < 10 && (ours = Run(new ProcessStartInfo("sh", "-c \"grep -lsxzF 'HOME=" + S.P("home") + "' /proc/[0-9]*/environ\""))) != ""; round++)
            foreach (string environ in ours.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    Kill(Process.GetProcessById(int.Parse(environ.Split('/')[2])));
                }
                catch (Exception)
                {
                    // Gone meanwhile.
                }
            }
            Kill(server);
            Kill(tray);
            S.Dispose();
        }
    }
}
