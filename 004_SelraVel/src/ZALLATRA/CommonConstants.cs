/*
 * Holds the size limit, rotation count, log file base names and log folder names used by the
 * logger.
 */
using ZALLATRA;

namespace ZALLATRA
{
    class CommonConstants
    {
        /// <summary>
        /// The rotation threshold of 2097152 equals 2 MiB and is compared with the logger's running
        /// character tally. MAX_FILES_COUNT below is the highest rotated index kept.
        /// </summary>
        public const long MAX_FILE_SIZE = 2097152;
        public const int MAX_FILES_COUNT = 24;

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
