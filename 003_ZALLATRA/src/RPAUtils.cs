using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Exceptions;

namespace ZALLATRA
{
    /// <summary>
    /// Helpers of the agent: the agent config file and its folders, help tips, JSON, sizes and
    /// names, images and the local addresses. The privilege switch is in RPAUtils.Privileges.cs,
    /// the process and window lookups in RPAUtils.Native.cs.
    /// <para>
    /// The config file is %APPDATA%\Evdeza\RPA\agent.properties: one "name=value" line per field of
    /// the installation key (the names AgentConstants gives, e.g. "aid", "akey", "url", "prDet"),
    /// the name in clear and the value encrypted with the master key (CryptUtil), so that a dev
    /// agent is known by its "dev" line before the master key is chosen.
    /// </para>
    /// </summary>
    static partial class RPAUtils
    {
        /// <summary>
        /// Fetched on use: Program.Main calls CheckAndCreatePropertiesFolder before it checks that
        /// the log file can be written, and shows its "Logger file access error" tip through this
        /// class, so this class must not fail to load when the logger does.
        /// </summary>
        private static RPALogger logger { get { return RPALogger.GetLogger(); } }
        static string className = "RPAUtils";

        private const string EVDEZA_FOLDER = "Evdeza";
        private const string CONF_FOLDER = "RPA";
        private const string AGENT_DATA_FOLDER = "RPAAgent";
        private const string UPDATE_FOLDER = "update";
        private const string DRIVER_FOLDER = "driver";
        private const string CONF_FILE_NAME = "agent.properties";
        private const string NATIVE_DLL_NAME = "ZALLATRANativeModule.dll";

        /// <summary>
        /// Value of the "dev" field of a dev installation key ("##dev=t").
        /// </summary>
        private const string DEV_VALUE = "t";

        private static readonly object confFileLock = new object();

        #region Folders and paths

        /// <summary>
        /// Creates the agent's conf folder (%APPDATA%\Evdeza\RPA), which holds the config file and
        /// the databases. The first call of Program.Main: it does not log before the folder exists.
        /// </summary>
        public static void CheckAndCreatePropertiesFolder()
        {
            try
            {
                string confFolder = GetConfFolderPath();
                if (!Directory.Exists(confFolder))
                {
                    Directory.CreateDirectory(confFolder);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    logger.Exception(className + ".CheckAndCreatePropertiesFolder", ex);
                }
                catch
                {
                    // The logger is checked right after this call by Program.Main.
                }
            }
        }

        /// <summary>
        /// Folder of ZALLATRASettings.db and of the agent database &lt;agentId&gt;.db.
        /// </summary>
        public static string GetDBFilePath()
        {
            return GetConfFolderPath();
        }

        public static bool IsSettingsDBAlreadyExists()
        {
            string methodName = className + ".IsSettingsDBAlreadyExists";
            logger.Entry(methodName);
            return File.Exists(Path.Combine(GetDBFilePath(), AgentConstants.ZALLATRA_SETTINGS_DB));
        }

        /// <summary>
        /// %APPDATA%\Evdeza\RPAAgent\update: the downloaded package, the updater copy and the copy of
        /// the config file taken before the update.
        /// </summary>
        public static string GetUpdateFolderPath()
        {
            return Path.Combine(GetAgentDataFolderPath(), UPDATE_FOLDER);
        }

        /// <summary>
        /// %APPDATA%\Evdeza\RPAAgent\driver\&lt;browser&gt;; each browser version gets its own folder
        /// below it.
        /// </summary>
        public static string GetDriverFolderBasePath(string browserName)
        {
            return Path.Combine(GetAgentDataFolderPath(), DRIVER_FOLDER, browserName);
        }

        /// <summary>
        /// The native hook library beside the agent's executable.
        /// </summary>
        public static string GetZALLATRANativeDLLPath()
        {
            return Path.Combine(GetAgentFolderPath(), NATIVE_DLL_NAME);
        }

        private static string GetConfFolderPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), EVDEZA_FOLDER, CONF_FOLDER);
        }

        private static string GetConfFilePath()
        {
            return Path.Combine(GetConfFolderPath(), CONF_FILE_NAME);
        }

        private static string GetAgentDataFolderPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), EVDEZA_FOLDER, AGENT_DATA_FOLDER);
        }

        private static string GetAgentFolderPath()
        {
            return Path.GetDirectoryName(GetAgentExecutablePath());
        }

        /// <summary>
        /// This class is compiled into the agent, so the executing assembly is the agent's
        /// executable also when a test host loads it.
        /// </summary>
        private static string GetAgentExecutablePath()
        {
            return Assembly.GetExecutingAssembly().Location;
        }

        #endregion

        #region Config file

        /// <summary>
        /// The config as the file holds it, decrypted with the master key in use; an empty config
        /// when there is no file.
        /// </summary>
        public static RPA_Config LoadConfigFile()
        {
            string methodName = className + ".LoadConfigFile";
            logger.Entry(methodName);
            try
            {
                return ZALLATRAAutomation.GetInstance().PopulateRPAConfig(ReadDecryptedConfFields(ZALLATRAAutomation.MASTER_ENCRIPTION_KEY));
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            return ZALLATRAAutomation.GetInstance().PopulateRPAConfig(new string[0]);
        }

        /// <summary>
        /// Read by Program.Main before LoadDevKeyFromConfigFile has chosen the master key, so the
        /// key is picked here from the file's "dev" line. Null when there is no config file.
        /// </summary>
        public static RPA_Config LoadToCheckDll()
        {
            string methodName = className + ".LoadToCheckDll";
            logger.Entry(methodName);
            try
            {
                if (!File.Exists(GetConfFilePath()))
                {
                    return null;
                }
                string cryptKey = ZALLATRAAutomation.MASTER_ENCRIPTION_KEY;
                string devKey = GetDevMasterKey();
                if (IsDevConfFile(ReadConfEntries(), devKey))
                {
                    cryptKey = devKey;
                }
                return ZALLATRAAutomation.GetInstance().PopulateRPAConfig(ReadDecryptedConfFields(cryptKey));
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            return null;
        }

        /// <summary>
        /// A config file written from a dev installation key holds "dev=t"; the dev master key then
        /// becomes the master key, as RegisterAgentForm does for a pasted dev key.
        /// </summary>
        public static void LoadDevKeyFromConfigFile()
        {
            string methodName = className + ".LoadDevKeyFromConfigFile";
            logger.Entry(methodName);
            try
            {
                string devKey = GetDevMasterKey();
                if (IsDevConfFile(ReadConfEntries(), devKey))
                {
                    logger.Info(methodName, "Dev agent: using the dev master key.");
                    ZALLATRAAutomation.SetMASTER_ENCRIPTION_KEY(devKey);
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        /// <summary>
        /// Replaces the file's contents with the given "name=value" fields and, when proxyDetails
        /// is not empty, the proxy ("server#port[#user#password]") under "prDet". No fields and no
        /// proxy leave an empty file, which is how unregistering clears it.
        /// </summary>
        public static void WritePropertiesInConfFile(string[] fields, string proxyDetails)
        {
            string methodName = className + ".WritePropertiesInConfFile";
            logger.Entry(methodName);
            try
            {
                CryptUtil cryptUtil = CryptUtil.GetInstance(ZALLATRAAutomation.MASTER_ENCRIPTION_KEY, 1);
                List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();
                foreach (string field in fields ?? new string[0])
                {
                    int idx = field.IndexOf('=');
                    if (idx <= 0)
                    {
                        continue;
                    }
                    string name = field.Substring(0, idx);
                    if (name.Equals(AgentConstants.PROXY_DETAILS) && proxyDetails.IsNonNullNonEmpty())
                    {
                        continue;
                    }
                    SetEntry(entries, name, cryptUtil.encrypt(field.Substring(idx + 1)));
                }
                if (proxyDetails.IsNonNullNonEmpty())
                {
                    SetEntry(entries, AgentConstants.PROXY_DETAILS, cryptUtil.encrypt(proxyDetails));
                }
                lock (confFileLock)
                {
                    WriteConfEntries(GetConfFilePath(), entries);
                }
                logger.Info(methodName, string.Format("Config file written with {0} fields.", entries.Count));
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        /// <summary>
        /// Stores the key, id and device id the server gave at registration.
        /// </summary>
        public static void PutAgentKeyInConfigFile(string agentKey, string agentId, string deviceId)
        {
            string methodName = className + ".PutAgentKeyInConfigFile";
            logger.Entry(methodName);
            try
            {
                CryptUtil cryptUtil = CryptUtil.GetInstance(ZALLATRAAutomation.MASTER_ENCRIPTION_KEY, 1);
                lock (confFileLock)
                {
                    List<KeyValuePair<string, string>> entries = ReadConfEntries();
                    SetEntry(entries, AgentConstants.AGENT_KEY, cryptUtil.encrypt(agentKey));
                    SetEntry(entries, AgentConstants.AGENT_ID, cryptUtil.encrypt(agentId));
                    SetEntry(entries, AgentConstants.DEVICE_ID, cryptUtil.encrypt(deviceId));
                    WriteConfEntries(GetConfFilePath(), entries);
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        /// <summary>
        /// Registered means the config file holds an agent key.
        /// </summary>
        public static bool IsAgentKeyRegistered()
        {
            string methodName = className + ".IsAgentKeyRegistered";
            logger.Entry(methodName);
            return ReadConfValue(AgentConstants.AGENT_KEY).IsNonNullNonEmpty();
        }

        /// <summary>
        /// Null when the file holds no agent id.
        /// </summary>
        public static string GetAgentIdFromConfigFile()
        {
            string methodName = className + ".GetAgentIdFromConfigFile";
            logger.Entry(methodName);
            string agentId = ReadConfValue(AgentConstants.AGENT_ID);
            return agentId.IsNonNullNonEmpty() ? agentId : null;
        }

        /// <summary>
        /// Keeps a copy of the config file in the update folder before the updater runs;
        /// MergeConfigFile takes it up again after the update.
        /// </summary>
        public static void CopyConfigFile()
        {
            string methodName = className + ".CopyConfigFile";
            logger.Entry(methodName);
            try
            {
                lock (confFileLock)
                {
                    string confFile = GetConfFilePath();
                    if (!File.Exists(confFile))
                    {
                        logger.Info(methodName, "No config file to copy.");
                        return;
                    }
                    Directory.CreateDirectory(GetUpdateFolderPath());
                    File.Copy(confFile, Path.Combine(GetUpdateFolderPath(), CONF_FILE_NAME), true);
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        /// <summary>
        /// After an update: the fields of the copy taken before the update, with the fields of the
        /// present config file over them, become the config file. The lines are merged as stored,
        /// so a file of an old version keeps its values for MigrateEncryptionKeyUsedInConfigFile.
        /// </summary>
        public static void MergeConfigFile()
        {
            string methodName = className + ".MergeConfigFile";
            logger.Entry(methodName);
            try
            {
                string oldConfFile = Path.Combine(GetUpdateFolderPath(), CONF_FILE_NAME);
                if (!File.Exists(oldConfFile))
                {
                    logger.Info(methodName, "No config file of the previous version in the update folder.");
                    return;
                }
                lock (confFileLock)
                {
                    List<KeyValuePair<string, string>> merged = ReadConfEntries(oldConfFile);
                    foreach (KeyValuePair<string, string> entry in ReadConfEntries())
                    {
                        SetEntry(merged, entry.Key, entry.Value);
                    }
                    WriteConfEntries(GetConfFilePath(), merged);
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        /// <summary>
        /// Called after an update from version 1.1.0.0 or older, whose config file did not hold
        /// its values encrypted with the master key: every value that does not decrypt with the
        /// master key is taken as stored and encrypted with it. True when the file then holds an
        /// agent key; false sends the agent to the register window.
        /// </summary>
        public static bool MigrateEncryptionKeyUsedInConfigFile()
        {
            string methodName = className + ".MigrateEncryptionKeyUsedInConfigFile";
            logger.Entry(methodName);
            try
            {
                CryptUtil cryptUtil = CryptUtil.GetInstance(ZALLATRAAutomation.MASTER_ENCRIPTION_KEY, 1);
                lock (confFileLock)
                {
                    List<KeyValuePair<string, string>> entries = ReadConfEntries();
                    if (entries.Count == 0)
                    {
                        logger.Info(methodName, "The config file holds no fields.");
                        return false;
                    }
                    List<KeyValuePair<string, string>> migrated = new List<KeyValuePair<string, string>>();
                    int migratedCount = 0;
                    foreach (KeyValuePair<string, string> entry in entries)
                    {
                        string value;
                        if (!cryptUtil.TryDecrypt(entry.Value, out value))
                        {
                            value = entry.Value;
                            migratedCount++;
                        }
                        SetEntry(migrated, entry.Key, cryptUtil.encrypt(value));
                    }
                    WriteConfEntries(GetConfFilePath(), migrated);
                    logger.Info(methodName, string.Format("{0} of {1} config values migrated.", migratedCount, migrated.Count));
                }
                return IsAgentKeyRegistered();
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            return false;
        }

        public static void DeleteConfFile()
        {
            string methodName = className + ".DeleteConfFile";
            logger.Entry(methodName);
            try
            {
                lock (confFileLock)
                {
                    if (File.Exists(GetConfFilePath()))
                    {
                        File.Delete(GetConfFilePath());
                        logger.Info(methodName, "Config file deleted.");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        private static string GetDevMasterKey()
        {
            return StringFromBase64String(Properties.Settings.Default.devMasterEncryptionKey);
        }

        /// <summary>
        /// The "dev" value is encrypted with the dev master key; a file of a version before the
        /// values were encrypted holds it as it is.
        /// </summary>
        private static bool IsDevConfFile(List<KeyValuePair<string, string>> entries, string devKey)
        {
            int idx = entries.FindIndex(e => e.Key.Equals(AgentConstants.DEV));
            if (idx < 0)
            {
                return false;
            }
            string stored = entries[idx].Value;
            if (stored.Equals(DEV_VALUE))
            {
                return true;
            }
            string value;
            return CryptUtil.GetInstance(devKey, 1).TryDecrypt(stored, out value) && DEV_VALUE.Equals(value);
        }

        private static string[] ReadDecryptedConfFields(string cryptKey)
        {
            CryptUtil cryptUtil = CryptUtil.GetInstance(cryptKey, 1);
            return ReadConfEntries().Select(e => e.Key + "=" + cryptUtil.decrypt(e.Value)).ToArray();
        }

        /// <summary>
        /// The decrypted value of one field, or null when the file does not hold it.
        /// </summary>
        private static string ReadConfValue(string name)
        {
            string methodName = className + ".ReadConfValue";
            try
            {
                List<KeyValuePair<string, string>> entries = ReadConfEntries();
                int idx = entries.FindIndex(e => e.Key.Equals(name));
                if (idx >= 0)
                {
                    return CryptUtil.GetInstance(ZALLATRAAutomation.MASTER_ENCRIPTION_KEY, 1).decrypt(entries[idx].Value);
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            return null;
        }

        private static List<KeyValuePair<string, string>> ReadConfEntries()
        {
            return ReadConfEntries(GetConfFilePath());
        }

        /// <summary>
        /// The "name=value" lines as stored, in their order; lines without a name are skipped.
        /// </summary>
        private static List<KeyValuePair<string, string>> ReadConfEntries(string filePath)
        {
            List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();
            lock (confFileLock)
            {
                if (!File.Exists(filePath))
                {
                    return entries;
                }
                foreach (string line in File.ReadAllLines(filePath, Encoding.UTF8))
                {
                    int idx = line.IndexOf('=');
                    if (idx <= 0)
                    {
                        continue;
                    }
                    entries.Add(new KeyValuePair<string, string>(line.Substring(0, idx), line.Substring(idx + 1)));
                }
            }
            return entries;
        }

        private static void WriteConfEntries(string filePath, List<KeyValuePair<string, string>> entries)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            File.WriteAllLines(filePath, entries.Select(e => e.Key + "=" + e.Value), new UTF8Encoding(false));
        }

        private static void SetEntry(List<KeyValuePair<string, string>> entries, string name, string value)
        {
            int idx = entries.FindIndex(e => e.Key.Equals(name));
            if (idx >= 0)
            {
                entries[idx] = new KeyValuePair<string, string>(name, value);
            }
            else
            {
                entries.Add(new KeyValuePair<string, string>(name, value));
            }
        }

        #endregion

        #region Version and status

        /// <summary>
        /// True when this agent's version (major.minor.build) is older than the stored
        /// minimumSupportVersion (2.0.0 when none is stored).
        /// </summary>
        public static bool isBelowMinimumSupportVersion()
        {
            string methodName = className + ".isBelowMinimumSupportVersion";
            logger.Entry(methodName);
            string minimumVersionText = RPASettings.GetValueWithOutDecrypt(AgentConstants.RPASettings.minimumSupportVersion) ?? AgentConstants.RPASettings.DEFAULT_MINIMUM_SUPPORT_VERSION;
            Version minimumVersion;
            if (!Version.TryParse(minimumVersionText, out minimumVersion))
            {
                logger.Error(methodName, "Minimum supported version is not a version: " + minimumVersionText);
                return false;
            }
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            Version current = new Version(version.Major, version.Minor, Math.Max(version.Build, 0));
            Version minimum = new Version(minimumVersion.Major, minimumVersion.Minor, Math.Max(minimumVersion.Build, 0));
            return current < minimum;
        }

        /// <summary>
        /// Hands the present status to the status window again, so it shows what changed since
        /// (agent name, new version, update state).
        /// </summary>
        public static void RefreshAgentStatus()
        {
            string methodName = className + ".RefreshAgentStatus";
            logger.Entry(methodName);
            try
            {
                StatusManager.manager.Status = StatusManager.manager.Status;
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        /// <summary>
        /// Live unless the dev master key is in use; the client app is told which key encrypts
        /// what the agent sends it.
        /// </summary>
        public static CryptKeyMode CryptKeyMode()
        {
            string methodName = className + ".CryptKeyMode";
            logger.Entry(methodName);
            string devKey = GetDevMasterKey();
            if (devKey.IsNonNullNonEmpty() && devKey.Equals(ZALLATRAAutomation.MASTER_ENCRIPTION_KEY))
            {
                return ZALLATRA.CryptKeyMode.Dev;
            }
            return ZALLATRA.CryptKeyMode.Live;
        }

        #endregion

        #region Help tip

        /// <summary>
        /// A message in the agent's help tip with its OK button, centred, on top; it returns when
        /// the tip is closed. width is the tip's width.
        /// </summary>
        public static void ShowHelpTip(string message, int width = 500, HorizontalAlignment alignment = HorizontalAlignment.Center)
        {
            ShowHelpTip(message, width, alignment, false, true, true);
        }

        /// <summary>
        /// Shown as a modal dialog, so it also works from Program.Main before Application.Run; from
        /// another thread it is shown on the status window's thread.
        /// </summary>
        public static void ShowHelpTip(string message, int width, HorizontalAlignment alignment, bool showSkipButton, bool showAtScreenCenter, bool topMost)
        {
            string methodName = className + ".ShowHelpTip";
            try
            {
                logger.Entry(methodName);
                logger.Info(methodName, "Help tip: " + message);
            }
            catch
            {
                // The "Logger file access error" tip is shown when the logger cannot write.
            }
            Action showTip = () =>
            {
                HelpTipForm helpTip = new HelpTipForm()
                {
                    Message = message,
                    messageAlignment = alignment,
                    ShowSkipButton = showSkipButton,
                    ShowAtScreenCenter = showAtScreenCenter,
                    TopMost = topMost
                };
                helpTip.Width = width;
                helpTip.ShowDialog();
            };
            Form statusWindow = null;
            try
            {
                statusWindow = ZTrayApplicationContext.appContext?.zallatraWindow;
            }
            catch (TypeInitializationException)
            {
                // Before Application.Run with a logger that cannot write, the tray class cannot
                // load; the tip is shown on this thread.
            }
            if (statusWindow != null && statusWindow.IsHandleCreated && statusWindow.InvokeRequired)
            {
                statusWindow.Invoke(showTip);
            }
            else
            {
                showTip();
            }
        }

        #endregion

        #region Agent data folders

        /// <summary>
        /// Removes the folders of earlier batches (element images of recordings) under this
        /// version's application data folder.
        /// </summary>
        public static void DeleteAllBatchFoldersOfCurrVersion()
        {
            string methodName = className + ".DeleteAllBatchFoldersOfCurrVersion";
            logger.Entry(methodName);
            try
            {
                foreach (string batchFolder in Directory.GetDirectories(Application.UserAppDataPath))
                {
                    DeleteDirectory(methodName, batchFolder);
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        /// <summary>
        /// Removes the application data folders of other versions (the folders beside this
        /// version's, named by a version).
        /// </summary>
        public static void DeleteAllTempFilesOfPreviousVersions()
        {
            string methodName = className + ".DeleteAllTempFilesOfPreviousVersions";
            logger.Entry(methodName);
            try
            {
                DirectoryInfo currentVersionFolder = new DirectoryInfo(Application.UserAppDataPath);
                DirectoryInfo productFolder = currentVersionFolder.Parent;
                if (productFolder == null)
                {
                    return;
                }
                foreach (DirectoryInfo folder in productFolder.GetDirectories())
                {
                    Version folderVersion;
                    if (!folder.Name.Equals(currentVersionFolder.Name) && Version.TryParse(folder.Name.Split('+')[0], out folderVersion))
                    {
                        DeleteDirectory(methodName, folder.FullName);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        /// <summary>
        /// Removes the user settings files (user.config) of other versions and install locations,
        /// keeping this version's.
        /// </summary>
        public static void DeleteAllOtherUserConfigFiles()
        {
            string methodName = className + ".DeleteAllOtherUserConfigFiles";
            logger.Entry(methodName);
            try
            {
                DirectoryInfo versionFolder;
                DirectoryInfo userConfigFolder;
                if (!GetUserConfigFolders(out versionFolder, out userConfigFolder))
                {
                    return;
                }
                foreach (DirectoryInfo folder in userConfigFolder.GetDirectories())
                {
                    if (!folder.FullName.Equals(versionFolder.FullName))
                    {
                        DeleteDirectory(methodName, folder.FullName);
                    }
                }
                DirectoryInfo companyFolder = userConfigFolder.Parent;
                if (companyFolder != null)
                {
                    string prefix = UserConfigFolderPrefix(userConfigFolder.Name);
                    foreach (DirectoryInfo folder in companyFolder.GetDirectories(prefix + "*"))
                    {
                        if (!folder.FullName.Equals(userConfigFolder.FullName))
                        {
                            DeleteDirectory(methodName, folder.FullName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        /// <summary>
        /// Removes this agent's user settings folder with the user.config of every version.
        /// </summary>
        public static void DeleteUserConfigDirectory()
        {
            string methodName = className + ".DeleteUserConfigDirectory";
            logger.Entry(methodName);
            try
            {
                DirectoryInfo versionFolder;
                DirectoryInfo userConfigFolder;
                if (GetUserConfigFolders(out versionFolder, out userConfigFolder))
                {
                    DeleteDirectory(methodName, userConfigFolder.FullName);
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        /// <summary>
        /// user.config lives in &lt;user config folder&gt;\&lt;version&gt;\user.config, the user config
        /// folder being named "&lt;exe name&gt;_&lt;evidence&gt;_&lt;hash&gt;" (on Mono
        /// "&lt;product&gt;_&lt;evidence&gt;"). False when the folder is absent or not named so, so nothing outside
        /// the agent's own folder is removed.
        /// </summary>
        private static bool GetUserConfigFolders(out DirectoryInfo versionFolder, out DirectoryInfo userConfigFolder)
        {
            string userConfigFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            versionFolder = new FileInfo(userConfigFile).Directory;
            userConfigFolder = versionFolder?.Parent;
            if (userConfigFolder == null || !userConfigFolder.Exists)
            {
                return false;
            }
            string name = userConfigFolder.Name;
            return name.StartsWith(Path.GetFileName(GetAgentExecutablePath()) + "_", StringComparison.OrdinalIgnoreCase)
                || name.StartsWith(Application.ProductName + "_", StringComparison.OrdinalIgnoreCase);
        }

        private static string UserConfigFolderPrefix(string userConfigFolderName)
        {
            string exePrefix = Path.GetFileName(GetAgentExecutablePath()) + "_";
            return userConfigFolderName.StartsWith(exePrefix, StringComparison.OrdinalIgnoreCase) ? exePrefix : Application.ProductName + "_";
        }

        private static void DeleteDirectory(string methodName, string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    return;
                }
                Directory.Delete(path, true);
                logger.Info(methodName, "Deleted " + path);
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        #endregion

        #region JSON

        public static string Serialize(object obj, NullValueHandling nullValueHandling = NullValueHandling.Include, DefaultValueHandling defaultValueHandling = DefaultValueHandling.Include)
        {
            return Serializer.Serialize(obj, nullValueHandling, defaultValueHandling);
        }

        public static T Deserialize<T>(string json)
        {
            return Serializer.Deserialize<T>(json);
        }

        /// <summary>
        /// False when the text is not a JSON object of plain values.
        /// </summary>
        public static bool ConvertToStringDictionary(string json, out Dictionary<string, string> jsonDict)
        {
            string methodName = className + ".ConvertToStringDictionary";
            logger.Entry(methodName);
            try
            {
                jsonDict = Deserialize<Dictionary<string, string>>(json);
                return jsonDict != null;
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            jsonDict = null;
            return false;
        }

        #endregion

        #region Names, sizes and values

        /// <summary>
        /// For example 1536 gives "1.5 KB".
        /// </summary>
        public static string FormatSize(long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = bytes;
            int unit = 0;
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return string.Format(CultureInfo.InvariantCulture, "{0:0.##} {1}", size, units[unit]);
        }

        /// <summary>
        /// A file name unique to this moment for the index-th image of a configuration, e.g.
        /// "1718000000000_1.png".
        /// </summary>
        public static string FileUniqueNameForIndex(int index)
        {
            return string.Format("{0}_{1}.png", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), index);
        }

        /// <summary>
        /// The name the server knows the output type by ("text", "dictionary", "array",
        /// "dictionaryOfArray").
        /// </summary>
        public static string OutputTypeValue(OutputType outputType)
        {
            return outputType.ToString();
        }

        /// <summary>
        /// True when the file is larger than sizeLimit bytes.
        /// </summary>
        public static bool CheckFileSizeLimit(string filePath, long sizeLimit)
        {
            string methodName = className + ".CheckFileSizeLimit";
            logger.Entry(methodName);
            return new FileInfo(filePath).Length > sizeLimit;
        }

        /// <summary>
        /// True when the PDF does not open with the given password (empty: without one).
        /// </summary>
        public static bool IsPdfPasswordProtected(string filePath, string password)
        {
            string methodName = className + ".IsPdfPasswordProtected";
            logger.Entry(methodName);
            try
            {
                ParsingOptions parsingOptions = new ParsingOptions();
                if (password.IsNonNullNonEmpty())
                {
                    parsingOptions.Password = password;
                }
                using (PdfDocument document = PdfDocument.Open(filePath, parsingOptions))
                {
                    if (document.NumberOfPages > 0)
                    {
                        document.GetPage(1);
                    }
                }
                return false;
            }
            catch (PdfDocumentEncryptedException ex)
            {
                logger.Info(methodName, ex.Message);
                return true;
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            return false;
        }

        public static string StringFromBase64String(string base64String)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64String));
        }

        #endregion

        #region Images

        /// <summary>
        /// The captured element image of a configuration (ZALLATRAAutomation.captureImageName in
        /// this version's application data folder) as base64; empty when there is none.
        /// </summary>
        public static string ImageToBase64()
        {
            string methodName = className + ".ImageToBase64";
            logger.Entry(methodName);
            return Base64StringFromImage(Path.Combine(Application.UserAppDataPath, ZALLATRAAutomation.captureImageName));
        }

        /// <summary>
        /// The image file as base64; empty when it cannot be read.
        /// </summary>
        public static string Base64StringFromImage(string imagePath)
        {
            string methodName = className + ".Base64StringFromImage";
            logger.Entry(methodName);
            try
            {
                return Convert.ToBase64String(File.ReadAllBytes(imagePath));
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Saves the screen area of a recorded element as a JPEG in the batch's folder under this
        /// version's application data folder and returns the file's path (null when it failed).
        /// </summary>
        public static string SaveRecElementImage(RECT rect, string batchFolderName, string fileName)
        {
            string methodName = className + ".SaveRecElementImage";
            logger.Entry(methodName);
            try
            {
                string batchFolder = Path.Combine(Application.UserAppDataPath, batchFolderName ?? string.Empty);
                Directory.CreateDirectory(batchFolder);
                string filePath = Path.Combine(batchFolder, fileName);
                using (Bitmap bitmap = new Bitmap(Math.Max(rect.Width, 1), Math.Max(rect.Height, 1)))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.CopyFromScreen(rect.X, rect.Y, 0, 0, bitmap.Size);
                    }
                    bitmap.Save(filePath, ImageFormat.Jpeg);
                }
                return filePath;
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            return null;
        }

        #endregion

        #region Dialogs and network

        /// <summary>
        /// Shows an open-file dialog owned by the given window (the client app's) and returns the
        /// chosen path, or the empty string when none was chosen. Runs on an STA thread of its own,
        /// as it is called from the socket thread.
        /// </summary>
        public static string OpenFileDialogAndGetPath(string filter, IntPtr windowHandle)
        {
            string methodName = className + ".OpenFileDialogAndGetPath";
            logger.Entry(methodName);
            string path = string.Empty;
            Thread dialogThread = new Thread(() =>
            {
                try
                {
                    using (OpenFileDialog openFileDialog = new OpenFileDialog())
                    {
                        if (filter.IsNonNullNonEmpty())
                        {
                            openFileDialog.Filter = filter;
                        }
                        DialogResult result = windowHandle != IntPtr.Zero ? openFileDialog.ShowDialog(new WindowWrapper(windowHandle)) : openFileDialog.ShowDialog();
                        if (result == DialogResult.OK)
                        {
                            path = openFileDialog.FileName;
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Exception(methodName, ex);
                }
            });
            dialogThread.SetApartmentState(ApartmentState.STA);
            dialogThread.Start();
            dialogThread.Join();
            return path;
        }

        /// <summary>
        /// The addresses of the network interfaces that are up, for the log, e.g.
        /// "IPv4: 192.168.1.5 IPv6: fe80::1".
        /// </summary>
        public static string GetLocalIPv4And6()
        {
            string methodName = className + ".GetLocalIPv4And6";
            logger.Entry(methodName);
            List<string> ipv4 = new List<string>();
            List<string> ipv6 = new List<string>();
            try
            {
                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (networkInterface.OperationalStatus != OperationalStatus.Up || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    {
                        continue;
                    }
                    foreach (UnicastIPAddressInformation address in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ipv4.Add(address.Address.ToString());
                        }
                        else if (address.Address.AddressFamily == AddressFamily.InterNetworkV6)
                        {
                            ipv6.Add(address.Address.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            return string.Format("IPv4: {0} IPv6: {1}", string.Join(", ", ipv4), string.Join(", ", ipv6));
        }

        #endregion
    }
}
