/*
 * Holds the agent's process and executable names, the launch verb and argument, and the per-user
 * compatibility-layers registry path.
 */
namespace UninstallAgentLauncher
{
    static class InstallerConstants
    {
        public const string zallatraAgentName = "EvdezaRPAAgent";
        public const string zallatraAgentFileName = "EvdezaRPAAgent.exe";
        public const string runAsAdminVerb = "runas";
        public const string uninstallAgrument = "uninstall";
        public const uint noFlags = 0;
        public const string registryKey = @"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers";
    }
}
