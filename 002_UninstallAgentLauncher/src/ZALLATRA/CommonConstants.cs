/*
 * Holds log rotation limits and log file and folder names; RPALogger builds its paths from
 * UTILITY_FILENAME and OTHER_LOG_FOLDER.
 */
namespace ZALLATRA
{
    class CommonConstants
    {
        /// <summary>
        /// Compared with a running character count, not bytes on disk: 2,097,152.
        /// </summary>
        public const long MAX_FILE_SIZE = 2 * 1024 * 1024; //2MB as limit
        public const int MAX_FILES_COUNT = 24; //24 logs working out to be 48mb of file size
        public const string DEF_FILENAME = "RPAAgentLog";
        public const string CLIENT_FILENAME = "RPAClientLog";
        public const string UPDATER_FILENAME = "RPAUpdaterLog";
        public const string UTILITY_FILENAME = "RPAUninstallAgentLauncherLog";
        public const string CLIENT_INSTALLER_FILENAME = "RPAClientInstallerLog";
        public const string AGENT_LOG_FOLDER = "Agent logs";
        public const string CLIENT_LOG_FOLDER = "Client logs";
        public const string OTHER_LOG_FOLDER = "Other logs";

    }
}
