using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>The agent's own start (bin/EvdezaRPAAgent.exe under mono, on the test run's X display).</summary>
    public class AgentTests
    {
        [Fact]
        public void StartCreatesSettingsTrayAndRegisterWindowAndEmptyKeyShowsHint()
        {
            using (var a = new AgentServer())
            {
                AgentServer.WaitWindow("Evdeza RPA Agent - Register");
                AgentServer.WaitWindow("Agent key");
                string settings = AgentServer.Sql(Path.Combine(a.ConfigDir, "ZALLATRASettings.db"), "select settings_key || '=' || value from rpa_settings");
                Assert.Contains("minimumSupportVersion=2.0.0", settings);
                Assert.Equal(9, settings.Trim().Split('\n').Length);
                Assert.Contains("[ZTrayApplicationContext.RedefineMenus] :: Entry", a.AgentLog);

                a.Click("Register agent");
                a.WaitAgentLog("Help tip: Copy and paste the agent installation key from your Evdeza RPA account.");
            }
        }
    }
}
