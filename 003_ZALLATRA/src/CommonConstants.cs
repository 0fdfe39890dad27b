/*
 * Names and limits for log files and their folders. MAX_FILE_SIZE is 2097152 bytes, which is 2 ×
 * 1024 × 1024, and at most 24 files are kept.
 */
namespace ZALLATRA
{
	class CommonConstants
	{
		public const long MAX_FILE_SIZE = 2097152; // 2 MB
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
