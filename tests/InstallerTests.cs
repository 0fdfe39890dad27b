using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>004 SelraVel.exe install | uninstall, against stubs/powershell.exe.</summary>
    public class InstallerTests
    {
        const string query = "Get-AppXPackage | Where-Object packagefullname -like *'ZALLATRAClient_'*";

        static Sandbox Installer()
        {
            var s = new Sandbox("SelraVel.exe");
            s.Info.EnvironmentVariables["POWERSHELL_STUB_PACKAGES"] = s.P("packages");
            s.Info.EnvironmentVariables["POWERSHELL_STUB_COMMANDS"] = s.P("commands");
            File.WriteAllText(Path.Combine(s.App, "ZALLATRAClientPackage.appinstaller"), "<AppInstaller><MainBundle Name=\"ZALLATRAClient\" Version=\"1.2.3.0\" /></AppInstaller>");
            return s;
        }

        static string AddAppInstaller(Sandbox s) => "Add-AppPackage -AppInstaller -path " + Path.Combine(s.App, "ZALLATRAClientPackage.appinstaller");

        [Fact]
        public void InstallAddsThePackageOfTheAppInstaller()
        {
            using (var s = Installer())
            {
                s.Run("install");
                Assert.Equal(new[] { query, AddAppInstaller(s) }, File.ReadAllLines(s.P("commands")));
                Assert.Equal(new[] { "ZALLATRAClient_1.2.3.0" }, File.ReadAllLines(s.P("packages")));
            }
        }

        [Fact]
        public void InstallFallsBackToDownloadWhenInstallWritesStderr()
        {
            using (var s = Installer())
            {
                File.Copy(typeof(InstallerTests).Assembly.Location, Path.Combine(s.App, "EvdezaRPAAgent.exe")); // file version 5.6.7.8
                s.Info.EnvironmentVariables["POWERSHELL_STUB_INSTALL_ERROR"] = "Deployment failed";
                s.Run("install");
                string url = "https:///5.6.7/AppPackages/ZALLATRAClient/";
                Assert.Equal(new[] { query, AddAppInstaller(s), query,
                    "Add-AppPackage -path '" + url + "Dependencies/x86/Microsoft.WindowsAppRuntime.1.5.msix'",
                    "Add-AppxPackage -path '" + url + "Dependencies/x86/Microsoft.VCLibs.x86.14.00.Desktop.appx'",
                    "Add-AppxPackage -path '" + url + "Dependencies/x86/Microsoft.VCLibs.x86.14.00.appx'",
                    "Add-AppPackage -path '" + url + "ZALLATRAClient_x86_x64.msixbundle'" }, File.ReadAllLines(s.P("commands")));
                Assert.Contains("ZALLATRAClient_x86_x64", File.ReadAllLines(s.P("packages")));
            }
        }

        [Fact]
        public void UninstallRemovesThePackage()
        {
            using (var s = Installer())
            {
                File.WriteAllText(s.P("packages"), "Other_1.0\nZALLATRAClient_1.2.3.0\n");
                s.Run("uninstall");
                Assert.Equal(new[] { "Remove-AppPackage ((get-AppPackage).packagefullname  -Match'ZALLATRAClient_')[0]" }, File.ReadAllLines(s.P("commands")));
                Assert.Equal(new[] { "Other_1.0" }, File.ReadAllLines(s.P("packages")));
            }
        }
    }
}
