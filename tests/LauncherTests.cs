using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>002 UninstallAgentLauncher.exe [update | unregister pid | none].</summary>
    public class LauncherTests
    {
        const string log = "RPAUninstallAgentLauncherLog0.txt";

        /// <summary>The agent's place next to the launcher: a script that records its arguments after 1 s.</summary>
        static Sandbox Launcher()
        {
            var s = new Sandbox("UninstallAgentLauncher.exe");
            s.Script(Path.Combine(s.App, "EvdezaRPAAgent.exe"), "sleep 1; echo \"$*\" >> " + s.P("agent"));
            return s;
        }

        [Fact]
        public void UnregisterWaitsForOldAgentThenStartsPostunregister()
        {
            using (var s = Launcher())
            {
                Process old = Process.Start("sleep", "2");
                s.Run("unregister " + old.Id);
                Assert.True(old.HasExited);
                Assert.Equal("Postunregister", s.WaitFile("agent"));
                Assert.DoesNotContain("previous agent already killed", s.Log("Zoho", log));
            }
        }

        [Fact]
        public void UninstallRemovesRegistryValueEndsAgentsAndWaitsForAgentUninstall()
        {
            using (var s = Launcher())
            {
                string agent = Path.Combine(s.App, "EvdezaRPAAgent.exe");
                // Mono's file registry: HKCU\Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers
                string key = Path.Combine(s.P("home"), ".mono/registry/CurrentUser/software/microsoft/windows nt/currentversion/appcompatflags/layers");
                Directory.CreateDirectory(key);
                File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"" + agent + "\" type=\"string\">~ RUNASADMIN</value></values>");
                File.Copy("/bin/sleep", s.P("EvdezaRPAAgent"));
                Process running = Process.Start(s.P("EvdezaRPAAgent"), "60");

                s.Run("");

                Assert.Equal("uninstall", File.ReadAllText(s.P("agent")).Trim()); // already there: it waited
                Assert.True(running.WaitForExit(5000));
                Assert.DoesNotContain(agent, File.ReadAllText(Path.Combine(key, "values.xml")));
                Assert.Contains("registry entry removed", s.Log("Zoho", log));
            }
        }

        [Fact]
        public void UpdateStopsAtWindowsPipeSecurityOnMono()
        {
            using (var s = Launcher())
            {
                s.Run("update");
                string text = s.Log("Zoho", log);
                Assert.Contains("argument: update", text);
                Assert.Contains("WindowsIdentity.get_User", text); // the pipe ACL's Windows user
                Assert.False(File.Exists(s.P("agent")));
            }
        }
    }
}
