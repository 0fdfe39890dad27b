/*
 * Runs the agent's tray status window, starts the agent when the window loads, and runs on the UI
 * thread the actions that other threads ask for while an element is being configured.
 * StatusManager reports changes through StatusChanged, which uses Invoke to move them to the
 * form's thread. StatusChangedInMainThread then either pops the hidden window up for a few
 * statuses, or rebuilds the picture, texts and layout of the visible window. ZALLATRA_Load checks
 * for a failed migration, opens the agent database through MakeSQliteConnectionIfRequired, handles
 * the update and uninstall start modes, and then starts the listeners. Last, it starts a
 * background thread that starts the server and connects to DMS. Closing the window only hides it,
 * so the same instance is reused for every status.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Drawing;
using System.Net.NetworkInformation;

namespace ZALLATRA
{
    using static ZALLATRA.ZALLATRANativeDLL;
    using System.Drawing.Imaging;
    using System.Timers;
    using System.Runtime.InteropServices;

    public partial class ZALLATRAForm : Form, IObserver
    {
        /// <summary>
        /// Bound in the constructor so that other threads can pass it to Invoke and have the work
        /// run on this form's thread; the same holds for the Action fields below.
        /// </summary>
        public Action callInUIThreadDelegate;
        public Action invokeInUIThreadDelegeteObj;
        public Action invokeTutorialInUITreadDelegateObj;
        /// <summary>
        /// Takes the new status; StatusChanged invokes it so that the rendering in
        /// StatusChangedInMainThread always runs on the UI thread.
        /// </summary>
        public Action<ConnectivityStatus> invokeStatusChangeInUITreadDelegateObj;
        RPALogger logger = RPALogger.GetLogger();
        string className = "ZALLATRAForm";
        /// <summary>
        /// Shows the 30-second tip that asks the user to indicate an element once configuration has
        /// timed out.
        /// </summary>
        public Action invokeHelpTipForConfigTimeout;
        /// <summary>
        /// Closes both configuration tips, and marks the configuration tip as aborted if it was
        /// visible.
        /// </summary>
        public Action closeHelptipWhenConfigAborted;
        /**
         * Used to display help tip during configure agent.
         **/
        HelpTipForm configHelpTip;
        /**
         * Used to display help tip when configure agent time out occur,
         * this helptip will be closed after 30sec of display.
         **/
        HelpTipForm configTimeOutHelpTip;
        /**
         * To remember current status value
         **/
        ConnectivityStatus currentStatus;
        /*
         * Indicates whether the UI was launched by the timer
         * or just because status changed.
         */
        public bool isManualInvocation;
        /**
         * Indicates whether the Configure helptip is aborted when
         * 'Ctrl+q' is pressed , which is used when the 'Ctrl+q'
         * is pressed to make appropriate choice.
         **/
        bool configAbort;
        /// <summary>
        /// Created only in the uninstall branch of ZALLATRA_Load; its single 10-second tick ends
        /// the agent through time_unregister.
        /// </summary>
        public System.Windows.Forms.Timer timerUnregister;
        /// <summary>
        /// When true, the Connected status shows the "registered and connected" text and is always
        /// auto-dismissed; OnClosing and the auto-dismiss tick set it back to false.
        /// </summary>
        public bool showRegSuccessMsg;
        /// <summary>
        /// When true, a Connected status that arrives while the window is hidden is recorded but
        /// does not pop the window up.
        /// </summary>
        public bool restrictConnectionMessage;
        /// <summary>
        /// Text shown in the key label for the Exit status; it must be set before Exit is reported,
        /// or the label shows whatever this holds.
        /// </summary>
        public string exitStatusMessage;
        /// <summary>
        /// Hides the window 5000 ms after a Connected status was shown without manual invocation;
        /// the interval and the Tick handler are set in ZALLATRA_Load.
        /// </summary>
        System.Windows.Forms.Timer autoDismissTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Creates a new Evdeza Agent Dialog instance. This is the instance for the UI
        /// window that is shown to the user in the desktop tray
        /// </summary>
        public ZALLATRAForm()
        {
            // Every method builds the name "ZALLATRAForm.<method>" for the logger's entry and info
            // lines.
            string loggerMethodName = className + ".ZALLATRAForm";
            logger.Entry(loggerMethodName);
            InitializeComponent();
            // The delegates are bound after InitializeComponent, so the controls they touch exist
            // before any other thread can invoke them.
            callInUIThreadDelegate = new Action(CallInUIThreadMethod);
            invokeInUIThreadDelegeteObj = new Action(InvokeInUIThreadMethod);
            invokeTutorialInUITreadDelegateObj = new Action(InvokeHelpTipInUITreadMethod);
            invokeStatusChangeInUITreadDelegateObj = new Action<ConnectivityStatus>(StatusChangedInMainThread);
            invokeHelpTipForConfigTimeout = new Action(ShowConfigTimeoutHelptip);
            closeHelptipWhenConfigAborted = new Action(CloseConfigTimeoutHelptip);
        }

        /// <summary>
        /// Cancelling the close keeps this instance and its controls alive for later status
        /// pop-ups. The flags are reset so that the next pop-up is placed at the bottom right and
        /// is not treated as a registration message.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            //Cancel the Event
            e.Cancel = true;
            //make this flag false.
            isManualInvocation = false;
            this.Visible = false;
            showRegSuccessMsg = false;
        }

        //This method makes recording layout to visible again(e.g. if it was hidden due to the loss of guideline)
        private void InvokeInUIThreadMethod()
        {
            string loggerMethodName = className + ".InvokeInUIThreadMethod";
            logger.Entry(loggerMethodName);
            // Each call creates a new recording view and replaces the reference held by the
            // automation singleton; recLayoutShown is set only after Show has returned.
            ZALLATRAAutomation.GetInstance().recorderView = new RecordingViewForm();
            ZALLATRAAutomation.GetInstance().recorderView.Show();
            ZALLATRAAutomation.GetInstance().recLayoutShown = true;
        }

        /// <summary>
        /// Called when Alt+j is pressed to start configure agent
        /// This method is to display Kebelutton and tackbar bottom shine,
        /// and also hook keyboard to listen for select the elemnt as
        /// trigger element or visual element.
        /// </summary>
        public void CallInUIThreadMethod()
        {
            string loggerMethodName = className + ".CallInUIThreadMethod";
            logger.Entry(loggerMethodName);
            try
            {
                // The highlight flag is set, and the taskbar rectangle is stored on the command in
                // progress, before the hook starts delivering events.
                ZALLATRAAutomation.GetInstance().isHighlightStarted = true;
                ZALLATRAAutomation.GetInstance().commandInProgress.trayRec = RPAUtils.ReadTaskBarRect();
                // The frame the tracker shows and hides, made on this thread; the hook's events go
                // to the controller.
                if (ZALLATRAAutomation.GetInstance().highlighter == null)
                {
                    // The highlighter is created on this thread only once and reused for later
                    // configurations.
                    ZALLATRAAutomation.GetInstance().highlighter = new HighlighterForm();
                }
                if (callbackDelegate == null)
                {
                    // callbackDelegate and CallInstallHook come from the statically imported
                    // ZALLATRANativeDLL; the callback is assigned only once, so repeated calls
                    // install the hook with the same delegate.
                    callbackDelegate = ZALLATRAAutomation.GetInstance().MouseHookCallback;
                }
                CallInstallHook();
                ZALLATRAAutomation.GetInstance().mouseTracker.StartTracker();
            }
            catch (Exception e)
            {
                logger.Exception(loggerMethodName, e);
                // Any failure while the hook or tracker is being started aborts the command in
                // progress with userCancelledOperation instead of leaving a half-started
                // configuration.
                ZALLATRAAutomation.GetInstance().AbortConfigOrRecord(ZALLATRAAutomation.GetInstance().commandInProgress, ErrorCode.userCancelledOperation);
            }
        }

        /// <summary>
        /// This method is to display help tip for agent while
        /// configuring elements.
        /// </summary>
        public void InvokeHelpTipInUITreadMethod()
        {

            string loggerMethodName = className + ".InvokeHelpTipInUITreadMethod";
            logger.Entry(loggerMethodName);
            // A new tip is made on each call and replaces the earlier reference; it is 180 px
            // wider than the default so the longer RTF lines fit.
            configHelpTip = new HelpTipForm();
            configHelpTip.Width += 180;
            // The start tick lets the FormClosing handler tell whether the tip closed within 60000
            // ms of being shown.
            uint startTime = NativeUtils.GetTickCount();
            // The tip closes itself after 60000 ms, the same limit the closing handler checks.
            configHelpTip.helpTipCloseAuto(configHelpTip, 60000);
            configHelpTip.RtfMessage = "{\\rtf1\\ansi" +
                "{\\fonttbl\\f0\\fnil\\fcharset0 Lato - Regular;\\f1\\fnil\\fcharset0 Lato-Semibold;}{\\colortbl;\\red255\\green255\\blue255;}" +
                "\\ql\\f0\\fs22To select a highlighted element, press \\f1\\b Ctrl \\f0\\b0 + \\f1\\b Click\\f0\\b0  together.\\line " +
                "To select a highlighted element that disappears when clicked, press \\f1\\b Shift  \\f0\\b0 +  \\f1\\b Click\\f0\\b0  together.\\line " +
                "To cancel any operation, press \\f1\\b Alt \\f0\\b0 + \\f1\\b C\\f0\\b0  together.\\line}";
            configHelpTip.messageAlignment = HorizontalAlignment.Left;
            // Skipping the tip stores "configHelpTipSkipped" as "true" in the settings.
            configHelpTip.SkipHandler += (object sender, EventArgs e) => {
                RPASettings.UpdateSettingsValue("configHelpTipSkipped", "true");
            };
            // If IsTimeDiffNotGreaterThan accepts the time since startTime against 60000 ms, and
            // CloseConfigTimeoutHelptip did not mark an abort, closing the tip restarts the config
            // timer and stopwatch and reinstalls the hook, so the user's full selection time
            // begins only after the tip is gone.
            configHelpTip.FormClosing += (object sender, FormClosingEventArgs e) =>
            {
                if (ExtensionClass.IsTimeDiffNotGreaterThan(startTime, 60000u) && !configAbort)
                {
                    System.Timers.Timer configTimer = ZALLATRAAutomation.GetInstance().configTimer;
                    configTimer.Stop();
                    configTimer.Start();
                    ZALLATRAAutomation.GetInstance().configWatch.Restart();
                    CallInUIThreadMethod();
                }
                // The abort flag is cleared on every close, so a later tip is judged on its own.
                configAbort = false;
            };
            configHelpTip?.Show();
            // TopMost is set after Show, which keeps the tip above the application being
            // configured.
            configHelpTip.TopMost = true;
        }

        /// <summary>
        /// This method is to Display help tip when agent configuration closed
        /// due to no element being selected till timeout.
        /// </summary>
        public void ShowConfigTimeoutHelptip()
        {
            string loggerMethodName = className + ".ShowConfigTimeoutHelptip";
            logger.Entry(loggerMethodName);
            // Each call makes a new tip that closes itself after 30000 ms; skipping it stores
            // "indicateElementTipSkipped" as "true".
            configTimeOutHelpTip = new HelpTipForm();
            configTimeOutHelpTip.helpTipCloseAuto(configTimeOutHelpTip, 30000);
            configTimeOutHelpTip.Message = "Please indicate an UI element in the application to automate.";
            configTimeOutHelpTip.SkipHandler += (object sender, EventArgs e) => {
                RPASettings.UpdateSettingsValue("indicateElementTipSkipped", "true");
            };
            configTimeOutHelpTip?.Show();
        }

        /// <summary>
        /// This method is to close the cofigure help tip, when users press
        /// 'Ctrl+q'.
        /// </summary>
        public void CloseConfigTimeoutHelptip()
        {
            string loggerMethodName = className + ".CloseConfigTimeoutHelptip";
            logger.Entry(loggerMethodName);
            // The timeout tip is closed first, whether or not it was ever shown.
            configTimeOutHelpTip?.Close();
            if (configHelpTip != null)
            {
                // configAbort must be set before Close, because Close raises the tip's FormClosing
                // handler. That handler would otherwise restart the config timer and reinstall the
                // hook. A tip that is already hidden leaves the flag false.
                if (configHelpTip.Visible)
                {
                    configAbort = true;
                }
                configHelpTip?.Close();
            }
        }

        /// <summary>
        /// Form close event handler.
        /// </summary>
        private void ZALLATRA_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only logs; OnClosing has already cancelled the close and hidden the window.
            string loggerMethodName = className + ".ZALLATRA_FormClosing";
            logger.Entry(loggerMethodName);
        }

        /// <summary>
        /// This method will call DMS connector class to start up the server and also 
        /// it will connect to server ie, DMS.
        /// </summary>
        public void ConnectDMS()
        {
            string loggerMethodName = className + ".ConnectDMS";
            logger.Entry(loggerMethodName);
            // The config is read before the version check, and CreateNewDMSConnection is called in
            // both branches with its URL, device id and key.
            RPA_Config rpaConfig = ZALLATRAAutomation.GetInstance().GetRPAConfig();
            if (RPAUtils.isBelowMinimumSupportVersion())
            {
                // An agent below the minimum supported version is marked as restricted and
                // reported as BelowMinimumVersion, which shows the Update button.
                ZALLATRAAutomation.restrictConnection = true;
                StatusManager.manager.Status = ConnectivityStatus.BelowMinimumVersion;
                logger.Info(loggerMethodName, "DMS connection blocked due to non supported version of agent");
            } else if (ZALLATRAAutomation.restrictConnection)
            {
                // A restriction left over from an earlier call is lifted once the version is
                // supported again.
                ZALLATRAAutomation.restrictConnection = false;
            }
            WebSharpDMSConnector.GetInstance().CreateNewDMSConnection(rpaConfig.dms_url, rpaConfig.prd, rpaConfig.deviceId, rpaConfig.agentKey);
        }

        /// <summary>
        /// ZALLATRA Load event handler. Invoked when the ZALLATRA window is opened.
        /// Performs the necessary Offline as well as Online checks, and informs 
        /// the user accordingly.
        /// </summary>
        private void ZALLATRA_Load(object sender, EventArgs e)
        {
            // The width is fixed at 581 before any centering below, because every horizontal
            // position is computed as (Width - controlWidth) / 2.
            this.Width = 581;
            string loggerMethodName = className + ".ZALLATRA_Load";
            logger.Entry(loggerMethodName);
            Font semibold10 = LatoFont.Font(10, LatoFontStyle.SemiBold);
            Font regular10 = LatoFont.Font(10, LatoFontStyle.Regular);
            Font regular9 = LatoFont.Font(9, LatoFontStyle.Regular);
            titleLabel.Font = semibold10;
            connectivityKeyLabel.Font = semibold10;
            connectivityValueLabel.Font = regular10;
            okButton.Font = AgentConstants.Button_Font;
            versionKeyLabel.Font = regular10;
            versionValueLabel.Font = semibold10;
            manualUpdateLabel.Font = regular10;
            manualUpdateLinkLabel.Font = regular10;
            executionPauseResumeStatusLabel.Font = regular9;
            // Draws a 1 px border around the pause/resume box. Width and height are cut by 1
            // because DrawRectangle covers the right and bottom edge pixels, which would otherwise
            // fall outside the client area.
            pauseResumeStatusContainer.Paint += (object s, PaintEventArgs pe) => {
                using (Pen outlinePen = new Pen(Color.FromArgb(217, 233, 255), 1))
                {
                    Rectangle rectContainer = pauseResumeStatusContainer.ClientRectangle;
                    rectContainer.Width -= 1;
                    rectContainer.Height -= 1;
                    pe.Graphics.DrawRectangle(outlinePen, rectContainer);
                }
            };
            var assembly = Assembly.GetEntryAssembly();
            Version version = assembly.GetName().Version;
            // Shows three parts of the entry assembly's version, for example 1.2.3 out of 1.2.3.0.
            versionValueLabel.Text = version.ToString(3);
            int padding = 15;
            // panel1 is kept zero-height and hidden, so it serves only as the top anchor: its
            // Bottom is 1, and the picture box starts at y = 1 + 30 = 31.
            panel1.Bounds = new Rectangle(1, 1, this.Bounds.Width - 2, 0);
            panel1.Visible = false;
            titleBarPictureBox.Location = new Point(8, padding / 2);
            titleLabel.Location = new Point(37, 12);

            // With Width 581, the picture box's x is (581 - 100) / 2 = 240, although its width is
            // set to 110.
            pictureBox1.Bounds = new Rectangle((Width - 100) / 2, panel1.Bottom + padding * 2, 110, 100);
            connectivityKeyLabel.Location = new Point((Width - connectivityKeyLabel.Width) / 2, pictureBox1.Bottom + padding * 2);
            connectivityValueLabel.Location = new Point((Width - connectivityValueLabel.Width) / 2, connectivityKeyLabel.Bottom + padding);
            okButton.Location = new Point((Width - okButton.Width) / 2, connectivityValueLabel.Bottom + padding);
            okButton.Hide();
            // From here on StatusManager calls StatusChanged on this form for every status change.
            StatusManager.manager.Register(this);
            autoDismissTimer.Interval = 5000;
            autoDismissTimer.Tick += new EventHandler(autoDismissTimerAction);
            // Runs on every Show and hide. In uninstall mode the window is forced hidden. An
            // unregistered agent that is not exiting reports NotRegistered. Otherwise the current
            // status is rendered again, and that render only does layout work when the window is
            // visible.
            this.VisibleChanged += (object aSender, EventArgs aEvent) =>
            {
                if (ZALLATRAAutomation.agentStartMode.Equals("uninstall"))
                {
                    this.Visible = false;
                }
                else if (!(RPAUtils.IsAgentKeyRegistered()) && StatusManager.manager.Status != ConnectivityStatus.Exit)
                {
                    StatusManager.manager.Status = ConnectivityStatus.NotRegistered;
                }
                else
                {
                    StatusChangedInMainThread(StatusManager.manager.Status);
                }
            };
            // A failed earlier migration stops the agent here, before the database and DMS are
            // touched, unless the agent is uninstalling.
            if (RPASettings.GetValueWithOutDecrypt("lastMigrationFailed", true)?.Equals("true") == true && !ZALLATRAAutomation.agentStartMode.Equals("uninstall"))
            {
                ZALLATRAAutomation.restrictConnection = true;
                StatusManager.manager.Status = ConnectivityStatus.InternalError;
                logger.Info(loggerMethodName, "Agent functionality stopped due to unsuccessful migration.");
                return;
            }
            // Runs on every start, before the mode-specific branches.
            RPAUtils.DeleteAllBatchFoldersOfCurrVersion();
            // This block runs only on the first start after a successful MSI update, with exit
            // code 0.
            if (ZALLATRAAutomation.agentStartMode.Equals("update") && ZALLATRAAutomation.msiInstallerExitCode == 0)
            {
                //Have to be called only once for one update
                RPAUtils.DeleteAllTempFilesOfPreviousVersions();
                //Removing hard restrict because of migration failed
                ZALLATRAAutomation.restrictConnection = false;
                // deleting all user configfile apart from the current user's config file
                RPAUtils.DeleteAllOtherUserConfigFiles();
                //old agent version conf file and new would be merged and new version would be saved in the conf file
                RPAUtils.MergeConfigFile();
                // The dev key is loaded from the merged config file, so it reflects the merge just
                // made.
                RPAUtils.LoadDevKeyFromConfigFile();
                logger.Info(loggerMethodName, "Conf file successfully merged.");
                //Migration of UTCP key
                Version enableEncryptionInConfigFileFromVersion = Version.Parse("1.1.0.0");
                if (Version.Parse(ZALLATRAAutomation.oldAgentVersion) <= enableEncryptionInConfigFileFromVersion && !RPAUtils.MigrateEncryptionKeyUsedInConfigFile())
                {
                    //Continue Registered Loop
                    logger.Info(loggerMethodName, "Waiting for Agent Registeration");
                    ZTrayApplicationContext.appContext.ShowRegisterUI();
                    return;
                }

                // The database must be open before Migration runs; if it cannot be opened the
                // start stops here.
                if (!MakeSQliteConnectionIfRequired())
                {
                    return;
                }
                //1.0.2 version introduced database
                if (ZALLATRAAutomation.oldAgentVersion != null && !ZALLATRAAutomation.oldAgentVersion.Equals(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(3)))
                {
                    Migration migration = new Migration();
                    migration.Run();
                    //Forcefully Stopped Agent functionality
                    if (RPASettings.GetValueWithOutDecrypt("lastMigrationFailed", true)?.Equals("true") == true)
                    {
                        ZALLATRAAutomation.restrictConnection = true;
                        StatusManager.manager.Status = ConnectivityStatus.InternalError;
                        return;
                    }
                }

                AgentUpdater.GetInstance().NotifyUpgradedAgent();
            }

            // Without a registered key, an uninstall removes the user config and settings database
            // and exits; a normal start shows registration instead.
            if (!(RPAUtils.IsAgentKeyRegistered()))
            {
                if (ZALLATRAAutomation.agentStartMode.Equals("uninstall"))
                {
                    RPAUtils.DeleteUserConfigDirectory();
                    DBConnector.GetInstance().DeleteZALLATRASettingsDataBase();
                    RPALogger.GetLogger().Info(loggerMethodName, "Agent not registered Killing Agent for uninstall");
                    ZTrayApplicationContext.appContext.ExitApp(true);
                    return;
                }
                else
                {
                    //Continue Registered Loop
                    logger.Info(loggerMethodName, "Waiting for Agent Registeration");
                    ZTrayApplicationContext.appContext.ShowRegisterUI();
                    return;
                }
            }
            // The second call returns true at once when the update branch already opened the
            // database; on failure an uninstall also deletes the conf file before exiting.
            if (!MakeSQliteConnectionIfRequired())
            {
                if (ZALLATRAAutomation.agentStartMode.Equals("uninstall"))
                {
                    //In addition to delete conf Folder and the DB delete conf file.
                    RPAUtils.DeleteConfFile();
                    RPAUtils.DeleteUserConfigDirectory();
                    DBConnector.GetInstance().DeleteZALLATRASettingsDataBase();
                    ZTrayApplicationContext.appContext.ExitApp(true);
                }
                return;
            }
            if (ZALLATRAAutomation.agentStartMode.Equals("uninstall"))
            {
                // A registered agent that is uninstalling is unregistered, then given 10 seconds
                // before time_unregister cleans up and terminates.
                RPAUtils.DeleteUserConfigDirectory();
                Enrollment.Unregister(false);
                timerUnregister = new System.Windows.Forms.Timer();
                timerUnregister.Enabled = true;
                timerUnregister.Interval = 10000;
                timerUnregister.Tick += new EventHandler(time_unregister);
                return;

            }
            // Contains is used here, while the update branch above uses Equals("update"). A failed
            // update only logs its exit code, and the run table is left as it is.
            if (ZALLATRAAutomation.agentStartMode.Contains("update"))
            {
                if (ZALLATRAAutomation.msiInstallerExitCode == 0)
                {
                    logger.Info(loggerMethodName, "Agent start mode : " + ZALLATRAAutomation.agentStartMode);
                    // Passes yetToStart and notInMemQueue to RunTable.UpdateSessionStatus after a
                    // successful update.
                    RunTable.UpdateSessionStatus(RunCommandStatus.yetToStart, RunCommandStatus.notInMemQueue);

                }
                else
                {
                    logger.Info(loggerMethodName, string.Format("Agent update failed. msiInstallerExitCode : {0}", ZALLATRAAutomation.msiInstallerExitCode));
                }

            }
            else if (RPASettings.GetValueWithOutDecrypt("runInNxtLaunch", true)?.Equals("true") == true)
            {
                // The "runInNxtLaunch" setting makes a normal start do the same run-table update
                // as a successful update.
                RunTable.UpdateSessionStatus(RunCommandStatus.yetToStart, RunCommandStatus.notInMemQueue);
            }
            else
            {
                // Without that setting, unprocessed run data is marked for deletion instead.
                RunTable.MarkUnprocessedDataToDeleteStatus();
            }

            if (!ZALLATRAAutomation.agentStartMode.Contains("update"))
            {
                logger.Info(loggerMethodName, "Before handle()");
                // The update check runs here only on normal starts; after an update it is skipped.
                AgentUpdater.GetInstance().Handle(false);
            }
            ZALLATRAAutomation.GetInstance().StartUpdateTimer();
            // Global keystroke hooking starts only once the database, the config and the pause
            // state are loaded.
            KeyStrokeListener.Listener.HookKeyStrokeApi();
            // commandExeStatus was loaded from the database by MakeSQliteConnectionIfRequired, so
            // the agent listens for the action that leaves its stored state: pause while
            // executing, resume while paused.
            if (ZALLATRAAutomation.GetInstance().commandExeStatus == CommandExeStatus.execute)
            {
                ZALLATRAAutomation.GetInstance().StartListeningPauseAction();
            }
            //CommandExeStatus is Pause
            else
            {
                ZALLATRAAutomation.GetInstance().StartListeningResumeAction();
                ZALLATRAAutomation.GetInstance().showExecutionPauseStatus = true;
            }
            // Writes the pause state back to the database after the listener has been chosen.
            ZALLATRAAutomation.GetInstance().UpdateCommandExeStatusInDB();
            // The stored desktop triggers start watching again now that the agent DB and its key
            // are open.
            DesktopTriggerController.Controller.Configure();
            {
                logger.Info(loggerMethodName, "Trying to connect DMS...");
                // Server start-up and the DMS connection run off the UI thread, so Load returns
                // and the window stays responsive. ConnectDMS follows StartServerAndZALLATRAClient
                // on the same thread, and status changes from there reach the window through
                // StatusChanged.
                Thread startServerAndDMSConnection = new Thread(() => {
                    ZALLATRAAutomation.GetInstance().StartServerAndZALLATRAClient();
                    ConnectDMS();
                });
                startServerAndDMSConnection.Start();
            }
        }

        private bool MakeSQliteConnectionIfRequired()
        {
            string loggerMethodName = className + ".MakeSQliteConnectionIfRequired";
            logger.Entry(loggerMethodName);
            try
            {
                // When a connection already exists nothing is reloaded and true is returned, so
                // ZALLATRA_Load can call this twice safely.
                if (DBConnector.GetInstance().sqLiteConnection == null)
                {
                    string agentId = RPAUtils.GetAgentIdFromConfigFile();
                    // A missing agent id returns false without showing any status.
                    if (agentId.IsNullOrEmpty())
                    {
                        return false;
                    }
                    // The database file is named after the agent id, for example "<agentId>.db",
                    // inside the folder from GetDBFilePath.
                    string agentDBFileName = agentId + ".db";
                    string agentDBFilePath = Path.Combine(RPAUtils.GetDBFilePath(), agentDBFileName);
                    if (!File.Exists(agentDBFilePath))
                    {
                        logger.Error(loggerMethodName, string.Format("The database file '{0}' is not found.", agentDBFileName));
                        ShowDBMissingStatus();
                        return false;
                    }
                    DBConnector.GetInstance().CreateOrOpenAgentDBConnection(agentId);
                    // The dynamic key is read from the just-opened database with the master key;
                    // without it nothing in the database can be decrypted, so it is reported like
                    // a missing database.
                    ZALLATRAAutomation.dynamicCryptKey = GeneralMap.GetKey("dynamic", ZALLATRAAutomation.MASTER_ENCRIPTION_KEY);
                    if (ZALLATRAAutomation.dynamicCryptKey == null)
                    {
                        logger.Error(loggerMethodName, "Encryption key missing");
                        ShowDBMissingStatus();
                        return false;
                    }
                    ZALLATRAAutomation.cryptUtilDynamic = CryptUtil.GetInstance(ZALLATRAAutomation.dynamicCryptKey);
                    ZALLATRAAutomation.agentName = GeneralMap.GetKeyWithOutDecrypt("agentname");
                    string commandExeStatus = GeneralMap.GetKeyWithOutDecrypt("commandExeStatus");
                    // A stored "true" means executions are paused; any other value, including a
                    // missing one, means execute.
                    if (commandExeStatus != null && commandExeStatus.Equals("true"))
                    {
                        ZALLATRAAutomation.GetInstance().commandExeStatus = CommandExeStatus.pause;
                    }
                    else
                    {
                        ZALLATRAAutomation.GetInstance().commandExeStatus = CommandExeStatus.execute;
                    }
                    ZALLATRAAutomation.GetInstance().LoadRPAConfig();
                    // The config is loaded first, then copied into httpReqConfig so that HTTP
                    // requests use the same values.
                    ZALLATRAAutomation.GetInstance().httpReqConfig = ZALLATRAAutomation.GetInstance().GetRPAConfig();
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Exception(loggerMethodName, ex);
                return false;
            }
        }

        private void ShowDBMissingStatus()
        {
            string loggerMethodName = className + ".ShowDBMissingStatus";
            logger.Entry(loggerMethodName);
            // Manual invocation makes the window open centered and stops it from auto-dismissing.
            // The status is set to Disconnected before the reason text is stored.
            isManualInvocation = true;
            CenterToScreen();
            StatusManager.manager.Status = ConnectivityStatus.Disconnected;
            StatusManager.manager.DisconnectionMessage = "Database missing. Kindly uninstall the agent and Try Again.";
        }

        public void CheckForUpdateAvailable()
        {
            string loggerMethodName = className + ".CheckForUpdateAvailable";
            logger.Entry(loggerMethodName);

            // if downloadurl is null, it means update check is not yet done
            if (currentStatus == ConnectivityStatus.Connected && AgentUpdater.GetInstance().downloadurl == null)
            {
                AgentUpdater.GetInstance().Handle(false);
            }
        }

        private void time_unregister(Object sender, EventArgs e)
        {
            string loggerMethodName = className + ".time_unregister";
            logger.Entry(loggerMethodName);
            // The timer is stopped first, so its Tick runs the termination only once.
            timerUnregister.Stop();
            logger.Info(loggerMethodName, "Timer ended.");
            ZALLATRAAutomation.GetInstance().CleanUpAndTerminate(false);
        }

        private void autoDismissTimerAction(Object sender, EventArgs e)
        {
            // The timer is stopped so the hide happens only once; the registration message flag is
            // cleared at the same time.
            if (autoDismissTimer.Enabled)
                autoDismissTimer.Stop();
            this.Visible = false;
            if(showRegSuccessMsg)
            {
                showRegSuccessMsg = false;
            }
        }

        public void StatusChanged(ConnectivityStatus status)
        {
            // Invoke blocks the calling thread until the UI thread has handled the status; it
            // needs the form's window handle to exist.
            Invoke(invokeStatusChangeInUITreadDelegateObj, status);
        }
        public void StatusChangedInMainThread(ConnectivityStatus status)
        {
            // A pending auto-dismiss is cancelled, so a timer started for an older status cannot
            // hide the window showing this one.
            if (autoDismissTimer.Enabled)
                autoDismissTimer.Stop();
            // While hidden, the window only records the status. It pops up for Disconnected,
            // NotRegistered or Connected, and only when the status changed. Show raises
            // VisibleChanged, which calls this method again while visible and does the layout. For
            // example, hidden Connecting followed by Connected pops up, while Connected reported
            // twice does not.
            if (!this.Visible)
            {
                if (currentStatus != status)
                {
                    if (status == ConnectivityStatus.Disconnected || status == ConnectivityStatus.NotRegistered || status == ConnectivityStatus.Connected)
                    {
                        if (restrictConnectionMessage && status == ConnectivityStatus.Connected)
                        {
                            currentStatus = status;
                            return;
                        }
                        this.Show();
                        this.Activate();
                    }
                }
                currentStatus = status;
                return;
            }
            // Every visible render first resets the controls to the defaults below, then the
            // switch changes only what its status needs.
            currentStatus = status;
            int padding = 15;
            pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            okButton.Visible = false;
            manualUpdateLabel.Visible = true;
            manualUpdateLinkLabel.Visible = false;
            connectivityKeyLabel.Text = "Connectivity Status";
            connectivityValueLabel.Visible = true;
            manualUpdateLinkLabel.Enabled = true;
            pauseResumeStatusContainer.Visible = false;
            // Set only by the Connected case, which is the only status that can auto-dismiss.
            bool shouldAutoDismiss = false;

            // Statuses without a case keep the defaults set above.
            switch (status)
            {
                //Agent downloading the zip file from DMS to update .
                case ConnectivityStatus.Connecting:
                    pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
                    UpdateAgentInfo(ZALLATRA.Properties.Resources.loading, null, "Connecting...");
                    connectivityValueLabel.Visible = false;
                    break;

                //Agent download completed and preparing to install via MSI.
                case ConnectivityStatus.Updating:
                    pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
                    UpdateAgentInfo(ZALLATRA.Properties.Resources.loading, null, "Updating agent...");
                    connectivityValueLabel.Visible = false;
                    break;

                //Agent not yet registered with DMS.
                case ConnectivityStatus.NotRegistered:
                    UpdateAgentInfo(ZALLATRA.Properties.Resources.img_disconnected, "Agent not registered.", "Agent Status");
                    okButton.Visible = true;
                    okButton.Text = "Register";
                    break;

                //Agent is connected with DMS.
                case ConnectivityStatus.Connected:
                    //Upon successful Registration, the isConfigWindowVisible will become false and ZALLATRA window cannot be used to close
                    /*Auto register may result in the condition that the config wizard is not visible
                    , shouldAutoDismiss variable is intended as other way to make auto dismiss work*/
                    if (showRegSuccessMsg)
                    {
                        isManualInvocation = false;
                    }
                    shouldAutoDismiss = !isManualInvocation;
                    string connectionMessage;
                    if (showRegSuccessMsg)
                    {
                        connectionMessage = (ZALLATRAAutomation.agentName == null) ? "The Agent is registered and connected to the server." : string.Format("The Agent '{0}' is registered and connected to the server.", ZALLATRAAutomation.agentName);
                        isManualInvocation = true;
                    }
                    else
                    {
                        connectionMessage = (ZALLATRAAutomation.agentName == null) ? "Agent connected to the server." : string.Format("Agent '{0}' connected to the server.", ZALLATRAAutomation.agentName);
                    }
                    // The pause/resume box is shown only for Connected and Disconnected, and only
                    // while executions are paused.
                    UpdatePauseResumeStatusVisibility();
                    // A null key text keeps "Connectivity Status", which was set in the reset
                    // above.
                    UpdateAgentInfo(ZALLATRA.Properties.Resources.img_connected, connectionMessage, null);
                    // The stored reason is cleared, so it is not shown again with a later
                    // disconnection.
                    StatusManager.manager.DisconnectionMessage = "";
                    break;

                //Agent disconnected due to naw or dms reject.
                case ConnectivityStatus.Disconnected:
                    pictureBox1.Image = ZALLATRA.Properties.Resources.img_disconnected;
                    string disConnectionMessage = ZALLATRAAutomation.agentName == null ? "Agent not connected to the server." : string.Format("Agent '{0}' isn't connected to the server.", ZALLATRAAutomation.agentName);
                    // A non-empty DisconnectionMessage is appended as a reason, for example the
                    // database-missing text from ShowDBMissingStatus.
                    if (StatusManager.manager.DisconnectionMessage != "")
                    {
                        disConnectionMessage += "\n\nReason: " + StatusManager.manager.DisconnectionMessage;
                    }
                    UpdatePauseResumeStatusVisibility();
                    UpdateAgentInfo(ZALLATRA.Properties.Resources.img_disconnected, disConnectionMessage, null);
                    break;

                case ConnectivityStatus.BelowMinimumVersion:
                    // The Update button sends a registered agent through ZALLATRA_ButtonAction to
                    // the mandatory update.
                    UpdateAgentInfo(ZALLATRA.Properties.Resources.img_disconnected, "Your agent version is older than the minimum supported version.\nPlease update to the latest version.", "Agent Status");
                    okButton.Visible = true;
                    okButton.Text = "Update";
                    break;

                //Agent stopped functionality because of internal error
                case ConnectivityStatus.InternalError:
                    UpdateAgentInfo(ZALLATRA.Properties.Resources.internal_error, "An internal error has occurred after the agent update.\nPlease contact support for assistance.", "Connection Failed");
                    // Forces the error window to open centered and not auto-dismiss.
                    isManualInvocation = true;
                    break;

                // Agent is getting exited by user
                case ConnectivityStatus.Exit:
                    pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
                    // The key label shows exitStatusMessage, and the value label is hidden.
                    UpdateAgentInfo(ZALLATRA.Properties.Resources.loading, null, exitStatusMessage);
                    connectivityValueLabel.Visible = false;
                    break;

            }
            // Labels are centered again because their AutoSize widths changed with the new texts;
            // the value label sits 5 px below the key label.
            connectivityKeyLabel.Location = new Point((Width - connectivityKeyLabel.Width) / 2, pictureBox1.Bottom + padding * 2);
            connectivityValueLabel.Location = new Point((Width - connectivityValueLabel.Width) / 2, connectivityKeyLabel.Bottom + 5);
            okButton.Location = new Point((Width - okButton.Width) / 2, connectivityValueLabel.Bottom + padding);
            // The next row starts under the button when it is shown, or else under the value
            // label.
            int YPosForVersionLabel = okButton.Visible ? okButton.Bottom : connectivityValueLabel.Bottom;
            if (pauseResumeStatusContainer.Visible == true)
            {
                // The box is as wide as the icon plus the label plus 16 px on each side, and as
                // tall as the label plus 8 px above and below. With the designer sizes 13 and 201
                // that is 246 by 32, at x = (581 - 246) / 2 = 167.
                int width = infoPictureBox.Width + executionPauseResumeStatusLabel.Width + (16 * 2);
                int height = executionPauseResumeStatusLabel.Height + (8 * 2);
                pauseResumeStatusContainer.Bounds = new Rectangle((Width - width) / 2, YPosForVersionLabel + padding, width, height);
                infoPictureBox.Location = new Point(16, (pauseResumeStatusContainer.Height - infoPictureBox.Height) / 2);
                // The label starts 5 px left of the icon's right edge: 16 + 13 - 5 = 24.
                executionPauseResumeStatusLabel.Location = new Point(infoPictureBox.Right - 5, (pauseResumeStatusContainer.Height - executionPauseResumeStatusLabel.Height) / 2);
                YPosForVersionLabel = pauseResumeStatusContainer.Bottom;
            }

            versionKeyLabel.Location = new Point(padding, YPosForVersionLabel + padding + 5);
            versionValueLabel.Location = new Point(versionKeyLabel.Right, versionKeyLabel.Top);
            //resetting the manual update message
            manualUpdateLabel.Text = "| Agent is up to date.";
            manualUpdateLabel.Location = new Point(versionValueLabel.Right, versionKeyLabel.Top);
            //Manual update needed and DMS indicate a new version
            if (AgentUpdater.GetInstance().ShouldUpdateManually() && status != ConnectivityStatus.BelowMinimumVersion)
            {
                manualUpdateLinkLabel.Visible = true;
                string newVersionAvailable = AgentUpdater.GetInstance().latestVersion.ToString(3);
                string manualUpdateMessage = string.Format("| New agent version '{0}' available.", newVersionAvailable);
                manualUpdateLabel.Text = manualUpdateMessage;
                // The link is placed 8 px into the label's right end and 2 px lower, to line up
                // with its text.
                manualUpdateLinkLabel.Location = new Point(manualUpdateLabel.Right - 8, versionKeyLabel.Top + 2);
            }

            // The form height is 55 px more than the bottom of the version row.
            this.Height = versionValueLabel.Bottom + padding + 40;

            StartPosition = FormStartPosition.Manual;
            if (isManualInvocation)
            {
                CenterToScreen();
            }
            else
            {
                // A status raised without manual invocation opens 15 px from the bottom-right
                // corner of the primary working area; for a 1920x1040 area and a 581x400 form,
                // that is (1324, 625).
                this.Location = new Point(
                    Screen.PrimaryScreen.WorkingArea.Width - this.Width - padding,
                    Screen.PrimaryScreen.WorkingArea.Height - this.Height - padding);
            }

            if (shouldAutoDismiss)
            {
                autoDismissTimer.Start();
            }

            // Invalidate repaints the form after the layout changes, including the pause/resume
            // border.
            this.Invalidate();
        }

        private void UpdatePauseResumeStatusVisibility()
        {
            string loggerMethodName = className + ".UpdatePauseResumeStatusVisibility";
            logger.Entry(loggerMethodName);
            // Mirrors the flag set in ZALLATRA_Load when executions start paused.
            if (ZALLATRAAutomation.GetInstance().showExecutionPauseStatus)
            {
                pauseResumeStatusContainer.Visible = true;
            }
            else
            {
                pauseResumeStatusContainer.Visible = false;
            }
        }

        private void UpdateAgentInfo(Image img, string conValueTxt, string conKeyTxt)
        {
            // A null text leaves that label unchanged, so callers can replace only the picture and
            // one of the two labels.
            pictureBox1.Image = img;
            if (conValueTxt != null)
            {
                connectivityValueLabel.Text = conValueTxt;
            }
            if (conKeyTxt != null)
            {
                connectivityKeyLabel.Text = conKeyTxt;
            }
        }

        private void ZALLATRA_ButtonAction(object sender, EventArgs e)
        {
            string loggerMethodName = className + ".ZALLATRA_ButtonAction";
            logger.Entry(loggerMethodName);
            // A registered agent can only reach this button through BelowMinimumVersion's Update,
            // so the click starts the mandatory update; an unregistered agent gets the
            // registration UI.
            if (RPAUtils.IsAgentKeyRegistered())
            {
                // An update already in progress makes the click do nothing; the window stays open.
                if (AgentUpdater.GetInstance().updateFlagEnabled)
                {
                    logger.Info(loggerMethodName, string.Format("Agent update is already in progress. So aborting the mandatory update."));
                    return;
                }

                this.Visible = false;
                // The update runs off the UI thread, and the update timer is restarted after
                // Handle returns.
                Thread mandatoryUpdate = new Thread(() =>
                {
                    AgentUpdater.GetInstance().Handle(false);
                    ZALLATRAAutomation.GetInstance().StartUpdateTimer();
                });
                mandatoryUpdate.Start();
            }
            else
            {
                ZTrayApplicationContext.appContext.ShowRegisterUI();
                this.Visible = false;
            }
        }
        private void manualUpdateLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string loggerMethodName = className + ".manualUpdateLinkLabel_LinkClicked";
            logger.Entry(loggerMethodName);
            // The window is hidden before the in-progress check, so it closes even when the manual
            // update is refused.
            this.Visible = false;
            //Aborting manual update if update is already in progress
            if (AgentUpdater.GetInstance().updateFlagEnabled)
            {
                logger.Info(loggerMethodName, string.Format("Agent {0} update is already in progress. So aborting the manual update.", AgentUpdater.GetInstance().GetUpdateType()));
                return;
            }
            ShowUpdateConfirmationHelpTip();

        }

        /**
        * Shows help tip at bottom right corner asking to confirm the manual update.
        */
        private void ShowUpdateConfirmationHelpTip()
        {
            string loggerMethodName = className + ".ShowUpdateConfirmationHelpTip";
            logger.Entry(loggerMethodName);
            // Only the Confirm button has an action here; Cancel passes no action.
            CustomHelpTip manualUpdateHelpTip = new CustomHelpTip(
                new CustomHelpTipConfig()
                {
                    message = "Updating the Evdeza RPA Agent will stop any currently running RPA flows.\nTo proceed, click \"Confirm\".",
                    leftButtonText = "Cancel",
                    rightButtonText = "Confirm",
                    rightButtonAction = () =>
                    {
                        // The manual update pre-processing runs on a background thread, so the UI
                        // does not wait on it.
                        Thread mandatoryUpdate = new Thread(() =>
                        {
                            logger.Info(loggerMethodName, "User clicked update button. Manual update started");
                            AgentUpdater.GetInstance().InitiateUpdatePreProcessingActivityAndUpdateIfRequired(UpdateType.MANUAL_UPDATE, false);
                        });
                        mandatoryUpdate.Start();
                    }
                }
            );
            manualUpdateHelpTip.Show();
        }
        public void ChangeInfoScreenAgentName()
        {
            string loggerMethodName = className + ".ChangeInfoScreenAgentName";
            logger.Entry(loggerMethodName);
            try
            {
                // Runs through the form held by the automation singleton's zallatraInst. It
                // replaces only the texts for Connected and Disconnected, with no relayout, and
                // ignores all other statuses.
                ZALLATRAAutomation.GetInstance().zallatraInst.Invoke(new Action(() =>
                {
                    switch (StatusManager.manager.Status)
                    {
                        case ConnectivityStatus.Connected:
                            string connectionMessage = (ZALLATRAAutomation.agentName == null) ? "Agent connected to the server." : string.Format("Agent '{0}' connected to the server.", ZALLATRAAutomation.agentName);
                            UpdateAgentInfo(ZALLATRA.Properties.Resources.img_connected, connectionMessage, null);
                            break;

                        case ConnectivityStatus.Disconnected:
                            string disConnectionMessage = ZALLATRAAutomation.agentName == null ? "Agent not connected to the server." : string.Format("Agent '{0}' isn't connected to the server.", ZALLATRAAutomation.agentName);
                            if (StatusManager.manager.DisconnectionMessage != "")
                            {
                                disConnectionMessage += "\n\nReason: " + StatusManager.manager.DisconnectionMessage;
                            }
                            UpdateAgentInfo(ZALLATRA.Properties.Resources.img_disconnected, disConnectionMessage, null);
                            break;
                    }
                }));
            }
            catch (Exception e)
            {
                // Exceptions from Invoke, such as a form without a window handle, are logged and
                // not rethrown.
                logger.Exception(loggerMethodName, e);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer's component container only on explicit disposal, then lets the
            // base form release its window.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            panel1 = new System.Windows.Forms.Panel();
            titleLabel = new DisabledLabel();
            connectivityKeyLabel = new System.Windows.Forms.Label();
            connectivityValueLabel = new System.Windows.Forms.Label();
            pictureBox1 = new System.Windows.Forms.PictureBox();
            titleBarPictureBox = new System.Windows.Forms.PictureBox();
            okButton = new RoundedButton();
            versionKeyLabel = new System.Windows.Forms.Label();
            versionValueLabel = new System.Windows.Forms.Label();
            manualUpdateLabel = new System.Windows.Forms.Label();
            manualUpdateLinkLabel = new System.Windows.Forms.LinkLabel();
            executionPauseResumeStatusLabel = new System.Windows.Forms.Label();
            infoPictureBox = new System.Windows.Forms.PictureBox();
            pauseResumeStatusContainer = new System.Windows.Forms.Panel();
            this.pauseResumeStatusContainer.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.Color.WhiteSmoke;
            this.panel1.Controls.Add(this.titleLabel);
            this.panel1.Controls.Add(titleBarPictureBox);
            this.panel1.Location = new System.Drawing.Point(1, 1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(565, 44);
            this.panel1.TabIndex = 1;
            //
            // titleBarPictureBox
            // 
            titleBarPictureBox.Enabled = false;
            titleBarPictureBox.Image = global::ZALLATRA.Properties.Resources.ic_title_bar;
            titleBarPictureBox.Location = new System.Drawing.Point(10, 12);
            titleBarPictureBox.Name = "titleBarPictureBox";
            titleBarPictureBox.Size = new System.Drawing.Size(21, 26);
            titleBarPictureBox.TabIndex = 2;
            titleBarPictureBox.TabStop = false;
            // 
            // titleLabel
            // 
            titleLabel.AutoSize = true;
            titleLabel.Enabled = false;
            titleLabel.Location = new System.Drawing.Point(15, 12);
            titleLabel.Name = "titleLabel";
            titleLabel.Size = new System.Drawing.Size(88, 13);
            titleLabel.TabIndex = 11;
            titleLabel.Text = "Evdeza RPA Agent";
            titleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // connectivityKeyLabel
            // 
            this.connectivityKeyLabel.AutoSize = true;
            this.connectivityKeyLabel.Location = new System.Drawing.Point(210, 215);
            this.connectivityKeyLabel.Name = "connectivityKeyLabel";
            this.connectivityKeyLabel.Size = new System.Drawing.Size(98, 13);
            this.connectivityKeyLabel.TabIndex = 2;
            this.connectivityKeyLabel.Text = "Connectivity Status";
            this.connectivityKeyLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // connectivityValueLabel
            // 
            this.connectivityValueLabel.AutoSize = true;
            this.connectivityValueLabel.Location = new System.Drawing.Point(115, 250);
            this.connectivityValueLabel.Name = "connectivityValueLabel";
            this.connectivityValueLabel.Size = new System.Drawing.Size(59, 13);
            this.connectivityValueLabel.TabIndex = 3;
            this.connectivityValueLabel.Text = "Connected";
            this.connectivityValueLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.connectivityValueLabel.UseMnemonic = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pictureBox1.Image = global::ZALLATRA.Properties.Resources.img_connected;
            this.pictureBox1.Location = new System.Drawing.Point(208, 73);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(100, 88);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 4;
            this.pictureBox1.TabStop = false;
            //
            //okButton
            //
            okButton.AutoSize = true;
            okButton.BackColor = System.Drawing.Color.FromArgb(26, 179, 148);
            okButton.BackgroundColor = System.Drawing.Color.FromArgb(20,124,237);
            okButton.BorderColor = System.Drawing.Color.Transparent;
            okButton.BorderRadius = 4;
            okButton.BorderSize = 0;
            okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            okButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            okButton.ForeColor = System.Drawing.Color.White;
            okButton.Location = new System.Drawing.Point(232, 281);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(76, 32);
            okButton.TabIndex = 9;
            okButton.Text = "Button";
            okButton.TextColor = System.Drawing.Color.White;
            okButton.UseVisualStyleBackColor = false;
            this.okButton.Click += new System.EventHandler(this.ZALLATRA_ButtonAction);
            // 
            // versionKeyLabel
            // 
            versionKeyLabel.AutoSize = true;
            versionKeyLabel.Enabled = false;
            versionKeyLabel.Location = new System.Drawing.Point(16, 331);
            versionKeyLabel.Name = "versionKeyLabel";
            versionKeyLabel.Size = new System.Drawing.Size(45, 13);
            versionKeyLabel.TabIndex = 12;
            versionKeyLabel.Text = "Version:";
            versionKeyLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // versionValueLabel
            // 
            versionValueLabel.AutoSize = true;
            versionValueLabel.Enabled = false;
            versionValueLabel.Location = new System.Drawing.Point(67, 331);
            versionValueLabel.Name = "versionValueLabel";
            versionValueLabel.Size = new System.Drawing.Size(31, 13);
            versionValueLabel.TabIndex = 13;
            versionValueLabel.Text = "1.0.0";
            versionValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // manualUpdateLabel
            // 
            manualUpdateLabel.AutoSize = true;
            manualUpdateLabel.Enabled = false;
            manualUpdateLabel.Location = new System.Drawing.Point(127, 331);
            manualUpdateLabel.Name = "manualUpdateLabel";
            manualUpdateLabel.Size = new System.Drawing.Size(168, 13);
            manualUpdateLabel.TabIndex = 14;
            manualUpdateLabel.Text = "| New agent version '{0}' available.";
            manualUpdateLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // manualUpdateLinkLabel
            // 
            manualUpdateLinkLabel.AutoSize = true;
            manualUpdateLinkLabel.Location = new System.Drawing.Point(294, 333);
            manualUpdateLinkLabel.Name = "manualUpdateLinkLabel";
            manualUpdateLinkLabel.Size = new System.Drawing.Size(67, 13);
            manualUpdateLinkLabel.TabIndex = 15;
            manualUpdateLinkLabel.TabStop = true;
            manualUpdateLinkLabel.Text = "Update now";
            manualUpdateLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(manualUpdateLinkLabel_LinkClicked);
            // 
            // executionPauseResumeStatusLabel
            // 
            executionPauseResumeStatusLabel.AutoSize = true;
            executionPauseResumeStatusLabel.Enabled = true;
            executionPauseResumeStatusLabel.Location = new System.Drawing.Point(528, 407);
            executionPauseResumeStatusLabel.Name = "executionPauseResumeStatusLabel";
            executionPauseResumeStatusLabel.Size = new System.Drawing.Size(201, 16);
            executionPauseResumeStatusLabel.TabIndex = 16;
            executionPauseResumeStatusLabel.Text = "Executions have been paused";
            executionPauseResumeStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            //
            // infoPictureBox
            //
            infoPictureBox.Enabled = false;
            infoPictureBox.Image = global::ZALLATRA.Properties.Resources.info;
            infoPictureBox.Location = new System.Drawing.Point(10, 12);
            infoPictureBox.Name = "infoPictureBox";
            infoPictureBox.Size = new System.Drawing.Size(13, 13);
            infoPictureBox.TabIndex = 17;
            infoPictureBox.TabStop = false;
            infoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            //
            //pauseResumeStatusContainer
            //
            pauseResumeStatusContainer.AutoSize = false;
            pauseResumeStatusContainer.BackColor = Color.FromArgb(245, 248, 252);
            pauseResumeStatusContainer.ForeColor = Color.Black;
            pauseResumeStatusContainer.Controls.Add(infoPictureBox);
            pauseResumeStatusContainer.Controls.Add(executionPauseResumeStatusLabel);
            pauseResumeStatusContainer.Location = new System.Drawing.Point(20, 20);
            pauseResumeStatusContainer.Visible = false;
            pauseResumeStatusContainer.Name = "pauseResumeStatusContainer";
            pauseResumeStatusContainer.TabIndex = 18;
            // 
            // ZALLATRAForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(565, 360);
            this.Controls.Add(manualUpdateLinkLabel);
            this.Controls.Add(manualUpdateLabel);
            this.Controls.Add(versionValueLabel);
            this.Controls.Add(versionKeyLabel);
            this.Controls.Add(okButton);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.connectivityValueLabel);
            this.Controls.Add(this.connectivityKeyLabel);
            this.Controls.Add(pauseResumeStatusContainer);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;            
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            using(var img = global::ZALLATRA.Properties.Resources.ic_title_bar)
            {
                img.MakeTransparent(Color.White);
                IntPtr handle = img.GetHicon();
                this.Icon = System.Drawing.Icon.FromHandle(handle);
            }
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "ZALLATRA";
            this.ShowInTaskbar = false;
            this.Text = "Evdeza RPA Agent";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ZALLATRA_FormClosing);
            this.Load += new System.EventHandler(this.ZALLATRA_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            pauseResumeStatusContainer.ResumeLayout(false);
            pauseResumeStatusContainer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion  Windows Form Designer generated code

        //Mandatory Variables
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Kept hidden with zero height by ZALLATRA_Load; its Bottom anchors the top of the status
        /// picture.
        /// </summary>
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label connectivityKeyLabel;
        private System.Windows.Forms.Label connectivityValueLabel;
        /// <summary>
        /// Status image, stretched by default and centered for the loading statuses.
        /// </summary>
        private System.Windows.Forms.PictureBox pictureBox1;
        private DisabledLabel titleLabel;
        /// <summary>
        /// Hidden unless the status is NotRegistered or BelowMinimumVersion, where its text becomes
        /// Register or Update.
        /// </summary>
        private RoundedButton okButton;
        private System.Windows.Forms.Label versionKeyLabel;
        private System.Windows.Forms.Label versionValueLabel;
        private System.Windows.Forms.Label manualUpdateLabel;
        /// <summary>
        /// Shown only when AgentUpdater asks for a manual update; a click leads to the confirmation
        /// tip.
        /// </summary>
        private System.Windows.Forms.LinkLabel manualUpdateLinkLabel;
        private System.Windows.Forms.PictureBox titleBarPictureBox;
        private System.Windows.Forms.Label executionPauseResumeStatusLabel;
        private System.Windows.Forms.PictureBox infoPictureBox;
        /// <summary>
        /// Shown only while executions are paused; its bounds are computed in
        /// StatusChangedInMainThread and its border is drawn by the Paint handler set in
        /// ZALLATRA_Load.
        /// </summary>
        private System.Windows.Forms.Panel pauseResumeStatusContainer;
    }
}
