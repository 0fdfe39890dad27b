using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using ZALLATRA.WebAutomation;

namespace ZALLATRA
{
    /// <summary>
    /// The agent's controller: holds the registered config and the keys, dispatches what the server
    /// sends, keeps the queue of run sessions with its executer thread, and the config and record
    /// state of the command in progress.
    /// </summary>
    partial class ZALLATRAAutomation
    {
        private static string className = "ZALLATRAAutomation";
        private static RPALogger logger = RPALogger.GetLogger();
        private static ZALLATRAAutomation instance;
        private static readonly object instanceLock = new object();

        public static string agentStartMode = string.Empty;
        public static int msiInstallerExitCode;
        public static string oldAgentVersion;
        public static string[] keyArgs;
        public static string[] registrationDetails;
        public static string agentName;
        public static string cluster = string.Empty;
        public static bool restrictConnection;
        public static string dynamicCryptKey;
        public static CryptUtil cryptUtilDynamic;
        public static string MASTER_ENCRIPTION_KEY = RPAUtils.StringFromBase64String(Properties.Settings.Default.masterEncryptionKey);
        public static string captureImageName = "capture.png";
        public static int dmsSendSizeLimit = 1024 * 1024;

        public RPA_Config rpaConfig;
        public RPA_Config httpReqConfig;
        public ZALLATRACommand commandInProgress;
        public CommandExeStatus commandExeStatus = CommandExeStatus.execute;
        public bool showExecutionPauseStatus;
        public bool isNetworkAvailable = true;
        public SocketServer socketServer;

        public object lockConfigTimer = new object();
        public object mouseMoveLock = new object();
        public System.Timers.Timer configTimer;
        public Stopwatch configWatch = new Stopwatch();
        public int currentConfigAppPid;
        public bool recLayoutShown;
        public bool isHighlightStarted;
        public RecordingViewForm recorderView;
        public System.Windows.Rect highlightRect;
        public Form highlighter;
        public MouseTracker mouseTracker;
        public Dictionary<string, ExcelHolder> configExcelInstances = new Dictionary<string, ExcelHolder>();
        public WebDriverInfo lastUsedDriverInfo;
        public bool gpuDisabledInWebdriverOptions;
        public bool webdriverSessionNotCreated;

        public ZALLATRAForm zallatraInst { get { return ZTrayApplicationContext.appContext?.zallatraWindow; } }

        private int mType;
        private readonly HashSet<string> dmsSequences = new HashSet<string>();
        private readonly LinkedList<ZALLATRACommand> rpaCommandList = new LinkedList<ZALLATRACommand>();
        private readonly Dictionary<string, AppInfo> runningAppDict = new Dictionary<string, AppInfo>();
        private readonly EventWaitHandle commandListQueueHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        private Thread commandQueueExecuter;
        private bool stopExecution;
        private System.Timers.Timer updateTimer;

        public static ZALLATRAAutomation GetInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new ZALLATRAAutomation();
                }
            }
            return instance;
        }

        public static void SetMASTER_ENCRIPTION_KEY(string key)
        {
            MASTER_ENCRIPTION_KEY = key;
        }

        #region Config

        public RPA_Config GetRPAConfig()
        {
            if (rpaConfig == null)
            {
                LoadRPAConfig();
            }
            return rpaConfig;
        }

        public void LoadRPAConfig()
        {
            string methodName = className + ".LoadRPAConfig";
            logger.Entry(methodName);
            rpaConfig = RPAUtils.LoadConfigFile();
        }

        /// <summary>
        /// Maps the "name=value" fields of an installation key or of the config file to the config,
        /// which becomes the agent's config (during registration the key's, so that the request goes
        /// through a proxy set in the register window); the cluster and the proxy
        /// ("server#port[#user#pass]") are taken over as well.
        /// </summary>
        public RPA_Config PopulateRPAConfig(string[] fields)
        {
            string methodName = className + ".PopulateRPAConfig";
            logger.Entry(methodName);
            RPA_Config config = new RPA_Config();
            foreach (string field in fields)
            {
                int idx = field.IndexOf('=');
                if (idx < 0)
                {
                    continue;
                }
                string value = field.Substring(idx + 1);
                switch (field.Substring(0, idx))
                {
                    case AgentConstants.HTTPS_URL: config.https_url = value; break;
                    case AgentConstants.DMS_URL: config.dms_url = value; break;
                    case AgentConstants.PRODUCT_CODE: config.prd = value; break;
                    case AgentConstants.AGENT_KEY: config.agentKey = value; break;
                    case AgentConstants.AGENT_ID: config.agentId = value; break;
                    case AgentConstants.DEVICE_ID: config.deviceId = value; break;
                    case AgentConstants.ZUID: config.zuid = value; break;
                    case AgentConstants.ZSOID: config.zsoid = value; break;
                    case AgentConstants.ACCOUNT_URL: config.accountsUrl = value; break;
                    case AgentConstants.CLIENT_ID: config.clientId = value; break;
                    case AgentConstants.CLIENT_SECRET: config.clientSecret = value; break;
                    case AgentConstants.REFRESH_TOKEN: config.refreshToken = value; break;
                    case AgentConstants.KEYMASK: config.keyMask = value; break;
                    case AgentConstants.DEV: config.dev = value; break;
                    case AgentConstants.NATIVE_DLL: config.nativeDll = value; break;
                    case AgentConstants.X_CLUSTER: cluster = value; break;
                    case AgentConstants.PROXY_DETAILS:
                        string[] proxy = value.Split('#');
                        if (proxy.Length >= 2 && proxy[0].Length > 0)
                        {
                            config.proxyConfigured = true;
                            config.proxyServer = proxy[0];
                            config.proxyPort = proxy[1];
                            if (proxy.Length >= 4)
                            {
                                config.proxyUsername = proxy[2];
                                config.proxyPassword = proxy[3];
                            }
                        }
                        break;
                }
            }
            rpaConfig = config;
            return config;
        }

        #endregion

        #region Start up

        public void StartServerAndZALLATRAClient()
        {
            string methodName = className + ".StartServerAndZALLATRAClient";
            logger.Entry(methodName);
            try
            {
                if (socketServer == null)
                {
                    socketServer = new SocketServer();
                    socketServer.Start();
                }
                ZALLATRAClientController.Default.LaunchZALLATRAClient();
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        /// <summary>
        /// Checks the server for a new agent version every hour.
        /// </summary>
        public void StartUpdateTimer()
        {
            string methodName = className + ".StartUpdateTimer";
            logger.Entry(methodName);
            if (updateTimer == null)
            {
                updateTimer = new System.Timers.Timer(60 * 60 * 1000);
                updateTimer.Elapsed += (sender, e) => AgentUpdater.GetInstance().Handle(false);
            }
            updateTimer.Stop();
            updateTimer.Start();
        }

        public void StartListeningPauseAction()
        {
            KeyStrokeListener.Listener.RemoveListenKeyStroke(ResumeKey, ExecuteResumeAction);
            KeyStrokeListener.Listener.ListenToKeyStroke(PauseKey, ExecutePauseAction, false);
        }

        public void StartListeningResumeAction()
        {
            KeyStrokeListener.Listener.RemoveListenKeyStroke(PauseKey, ExecutePauseAction);
            KeyStrokeListener.Listener.ListenToKeyStroke(ResumeKey, ExecuteResumeAction, false);
        }

        private static KeyStroke PauseKey { get { return new KeyStroke() { KeyCode = KeyCode.P, WinPressed = true, AltPressed = true }; } }
        private static KeyStroke ResumeKey { get { return new KeyStroke() { KeyCode = KeyCode.R, WinPressed = true, AltPressed = true }; } }

        public void UpdateCommandExeStatusInDB()
        {
            string methodName = className + ".UpdateCommandExeStatusInDB";
            logger.Entry(methodName);
            try
            {
                string value = (commandExeStatus == CommandExeStatus.pause).ToString().ToLower();
                string old = GeneralMap.GetKeyWithOutDecrypt(AgentConstants.COMMAND_EXE_STATUS);
                if (old == null)
                {
                    GeneralMap.InsertKey(AgentConstants.COMMAND_EXE_STATUS, value);
                }
                else
                {
                    GeneralMap.UpdateKey(AgentConstants.COMMAND_EXE_STATUS, old, value);
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        public void ShowNativeDLLIssueHelptip()
        {
            RPAUtils.ShowHelpTip(UITextConstants.NATIVE_DLL_MISSING_MSG, 450);
        }

        #endregion

        #region Messages from the server

        public int GetMType()
        {
            return mType;
        }

        public void ClearDMSSequenceCollection()
        {
            lock (dmsSequences)
            {
                dmsSequences.Clear();
            }
        }

        /// <summary>
        /// Parses one frame from the server and hands it to its handler. A frame whose sequence was
        /// seen already on this link is dropped.
        /// </summary>
        public void ProcessDMSMessage(string json)
        {
            string methodName = className + ".ProcessDMSMessage";
            logger.Entry(methodName);
            try
            {
                DMSMessage message = RPAUtils.Deserialize<DMSMessage>(json);
                if (message == null)
                {
                    return;
                }
                if (message.seq != null)
                {
                    lock (dmsSequences)
                    {
                        if (!dmsSequences.Add(message.seq))
                        {
                            return;
                        }
                    }
                }
                if (message.msg == null || message.msg.type == MsgType.Connection)
                {
                    HandleConnectionMessage(message);
                    return;
                }
                switch (message.msg.type)
                {
                    case MsgType.GenericTask:
                        new GenericTask() { data = message.msg.genericData }.Execute();
                        break;
                    case MsgType.AbortTask:
                        new AbortTask() { data = message.msg.abortData }.Execute();
                        break;
                    case MsgType.Trigger:
                        TriggerData triggerData = message.msg.triggerData as TriggerData;
                        if (triggerData.is_debug)
                        {
                            AddRPACommand(new ZALLATRACommand(message));
                        }
                        else
                        {
                            DesktopTriggerController.Controller.LiveTriggerDataReceived(triggerData);
                        }
                        break;
                    case MsgType.RpaCommand:
                        AddRPACommand(message);
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        private void HandleConnectionMessage(DMSMessage message)
        {
            string methodName = className + ".HandleConnectionMessage";
            int code;
            if (!int.TryParse(message.mtype, out code))
            {
                return;
            }
            mType = code;
            logger.Info(methodName, "mtype: " + code + " reason: " + message.reason, false);
            WebSharpDMSConnector connector = WebSharpDMSConnector.GetInstance();
            switch ((DMSConnectionResponseCode)code)
            {
                case DMSConnectionResponseCode.CONNECTION_MSG:
                    connector.SetSidAndUid(message.msg?.sid, message.msg?.uid);
                    connector.StartPing();
                    connector.ResetDMSTimer();
                    StatusManager.manager.DisconnectionMessage = "";
                    StatusManager.manager.Status = ConnectivityStatus.Connected;
                    StartCommandQueueExecuter();
                    SendPendingPauseResumeData();
                    ZTrayApplicationContext.appContext?.RedefineMenus();
                    break;
                case DMSConnectionResponseCode.AGENT_DISABLED:
                    DisconnectWithMessage(UITextConstants.AGENT_DISABLED);
                    break;
                case DMSConnectionResponseCode.INCORRECT_AGENT_KEY:
                    DisconnectWithMessage(UITextConstants.INCORRECT_AGENT_KEY);
                    break;
                case DMSConnectionResponseCode.AUTHENTICATION_FAILURE:
                    DisconnectWithMessage(UITextConstants.AUTHENTICATION_FAILURE);
                    break;
                case DMSConnectionResponseCode.AGENT_NOT_FOUND:
                case DMSConnectionResponseCode.AGENT_NOT_REGISTERED:
                case DMSConnectionResponseCode.DOS_BLOCK:
                case DMSConnectionResponseCode.SERVICE_DOWN:
                case DMSConnectionResponseCode.AGENT_KEY_EMPTY:
                    DisconnectWithMessage(message.reason ?? "");
                    break;
                case DMSConnectionResponseCode.RECONNECTION:
                case DMSConnectionResponseCode.RECONNECT_PRIMARYDC:
                    connector.ReconnectDMSWithNewSession(null, 0);
                    break;
            }
        }

        private void DisconnectWithMessage(string reason)
        {
            WebSharpDMSConnector.GetInstance().CloseDMS();
            StatusManager.manager.DisconnectionMessage = reason;
            StatusManager.manager.Status = ConnectivityStatus.Disconnected;
            ZTrayApplicationContext.appContext?.RedefineMenus();
        }

        #endregion

        #region Messages to the server

        /// <summary>
        /// Sends a JSON reply over the DMS link. A reply over the send size limit, or one that names
        /// a file, goes through the upload endpoint instead.
        /// </summary>
        public void SendJsonDataToServer(string json, string fileName = null, int fileSize = 0)
        {
            string methodName = className + ".SendJsonDataToServer";
            logger.Entry(methodName);
            if (UploadIfAboveSendSizeLimit(json, fileName, fileSize))
            {
                return;
            }
            WebSharpDMSConnector.GetInstance().SendData(json);
        }

        public void SendErrorThroughDMS(DMSMessage dmsMessage, ErrorCode errorCode, string message = null)
        {
            string methodName = className + ".SendErrorThroughDMS";
            logger.Entry(methodName);
            if (dmsMessage?.msg == null)
            {
                return;
            }
            ErrorResult result = new ErrorResult()
            {
                status = "error",
                message = message ?? ErrorConstants.GetErrorMsg(errorCode),
                error_code = (int)errorCode
            };
            IRPAErrorData data = null;
            switch (dmsMessage.msg.rpaData)
            {
                case ConfigData configData:
                    ConfigErrorData configError = RPAUtils.Deserialize<ConfigErrorData>(RPAUtils.Serialize(configData));
                    configError.result = result;
                    data = configError;
                    break;
                case RunData runData:
                    RunErrorData runError = RPAUtils.Deserialize<RunErrorData>(RPAUtils.Serialize(runData));
                    runError.result = result;
                    data = runError;
                    break;
                case RecordData recordData:
                    RecordErrorData recordError = RPAUtils.Deserialize<RecordErrorData>(RPAUtils.Serialize(recordData));
                    recordError.result = result;
                    data = recordError;
                    break;
            }
            if (dmsMessage.msg.triggerData is TriggerData triggerData)
            {
                TriggerErrorData triggerError = RPAUtils.Deserialize<TriggerErrorData>(RPAUtils.Serialize(triggerData));
                triggerError.result = result;
                data = triggerError;
            }
            RPAError error = new RPAError() { opr = dmsMessage.msg.opr, data = data };
            SendJsonDataToServer(RPAUtils.Serialize(error, NullValueHandling.Ignore, DefaultValueHandling.Ignore));
        }

        /// <summary>
        /// Tells the server that the command in progress ends with this error (agentExited from the
        /// tray's Exit, agentCrashed from the crash handlers), as the unregister paths do with
        /// SendErrorForTheCommandInProgress; the caller has already force-stopped a run.
        /// </summary>
        public void NotifyErrorToServer(ErrorCode errorCode)
        {
            string methodName = className + ".NotifyErrorToServer";
            logger.Entry(methodName);
            try
            {
                SendErrorForTheCommandInProgress(errorCode);
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        #endregion

        #region Exit

        /// <summary>
        /// Ends an unregistered agent (tray Unregister, DELETE_AGENT, the uninstall launch): stops the
        /// work and the link, removes the agent's database and clears the config file; an uninstall
        /// also removes the config file and the settings database. With restartAgent the uninstall
        /// launcher starts the agent again ("Postunregister") once this process has exited.
        /// </summary>
        public void CleanUpAndTerminate(bool restartAgent)
        {
            string methodName = className + ".CleanUpAndTerminate";
            logger.Entry(methodName);
            try
            {
                StopExecutionThread();
                ZTrayApplicationContext.appContext.CleanAgentPostUnregsiteration(false);
                DBConnector.GetInstance().DeleteAgentDataBase();
                if (agentStartMode.Equals("uninstall"))
                {
                    RPAUtils.DeleteConfFile();
                    DBConnector.GetInstance().DeleteZALLATRASettingsDataBase();
                }
                KeyStrokeListener.Listener.UnHookKeyStrokeApi();
                WebDriverManager.QuitAllWebdriversOpened();
                ZALLATRAClientController.Default.Close();
                if (restartAgent)
                {
                    RestartAgent();
                    return;
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            Environment.Exit(0);
        }

        public void RestartAgent()
        {
            string methodName = className + ".RestartAgent";
            logger.Entry(methodName);
            try
            {
                string launcher = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "UninstallAgentLauncher.exe");
                Process.Start(launcher, "unregister " + Process.GetCurrentProcess().Id);
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            Environment.Exit(0);
        }

        #endregion
    }
}
