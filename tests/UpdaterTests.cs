using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>001 RPAAgentUpdater.exe &lt;oldPid&gt; &lt;updateDir&gt; &lt;1|2&gt; &lt;starterPath&gt; &lt;version&gt;.</summary>
    public class UpdaterTests
    {
        static Sandbox Updater()
        {
            var s = new Sandbox("RPAAgentUpdater.exe");
            s.Info.EnvironmentVariables["MSIEXEC_ARGS_FILE"] = s.P("msi");
            s.Info.EnvironmentVariables["MSIEXEC_EXIT_CODE"] = "7";
            return s;
        }

        [Fact]
        public void WrongArgumentCountOnlyLogs()
        {
            using (var s = Updater())
            {
                s.Run("1 2");
                Assert.Contains("arg count: 2", s.Log("Evdeza", "RPAUpdaterLog0.txt"));
                Assert.False(File.Exists(s.P("msi")));
            }
        }

        [Fact]
        public void WaitsForOldAgentRunsMsiAndSendsUpdateLineThroughPipe()
        {
            using (var s = Updater())
            {
                // A native process named EvdezaRPAAgent plays the old agent (a script shows as its shell).
                File.Copy("/bin/sleep", s.P("EvdezaRPAAgent"));
                Process oldAgent = Process.Start(s.P("EvdezaRPAAgent"), "2");
                string received = null;
                var server = new Thread(() =>
                {
                    using (var pipe = new NamedPipeServerStream("zallatraPipeConnection"))
                    {
                        pipe.WaitForConnection();
                        received = new StreamReader(pipe).ReadLine();
                        var sw = new StreamWriter(pipe);
                        sw.WriteLine(Process.GetCurrentProcess().Id);
                        sw.Flush();
                    }
                }) { IsBackground = true };
                server.Start();

                s.Run(oldAgent.Id + " " + s.P("upd") + " 2 " + s.P("starter") + " 1.2.3");

                Assert.True(server.Join(5000));
                Assert.Equal("update 7 2 1.2.3", received);
                oldAgent.WaitForExit();
                Assert.Equal(0, oldAgent.ExitCode); // ended by itself, not by the updater's KillAgent
                string msi = s.P("upd") + "\\EvdezaRPAAgent.msi /qn /log " + s.P("upd") + "\\install.log";
                Assert.Equal(new[] { "/i " + msi, "/fa " + msi }, File.ReadAllLines(s.P("msi")));
                Assert.Contains(":: " + Process.GetCurrentProcess().Id, s.Log("Evdeza", "RPAUpdaterLog0.txt"));
                Assert.False(File.Exists(s.P("started")));
            }
        }

        [Fact]
        public void StartsStarterWhenNoPipeServerAnswers()
        {
            using (var s = Updater())
            {
                s.Info.EnvironmentVariables["TMPDIR"] = s.Dir; // no pipe socket there
                s.Script(s.P("starter"), "echo \"$*\" > " + s.P("started"));

                s.Run("1 " + s.P("upd") + " 1 " + s.P("starter") + " 1.2.3"); // after the 15 s connect timeout

                Assert.Equal("update 7 1 1.2.3 pipeStarterFailed privilegechange", s.WaitFile("started"));
                Assert.StartsWith("/i " + s.P("upd") + "\\EvdezaRPAAgent.msi /passive", File.ReadAllLines(s.P("msi"))[0]);
            }
        }
    }
}
