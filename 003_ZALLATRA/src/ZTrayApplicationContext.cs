/*
 * Runs the agent's system-tray presence. It builds the tray icon and context menu, shows the main
 * window, and routes each menu click to the automation, connector, enrollment or settings
 * singletons. The constructor stores the instance in the static appContext and then configures it.
 * RedefineMenus recomputes the paired items from connection, execution, proxy, registration and
 * elevation state. The screen-lock choice is stored as "true" or "false", applied through
 * SetThreadExecutionState, and relaxed or restored on session lock and unlock. Exit goes from
 * ExitingAgent to NotifyErrorAndExitApp on a worker thread, then to ExitApp, which marshals UI
 * updates back with Invoke before ending the process.
 */
using System;
using System.IO;
using System.Threading;
using System.Security;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Timers;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using ZALLATRA.WebAutomation;
using Timer = System.Timers.Timer;
using ZALLATRA.Properties;

namespace ZALLATRA {
    /// <summary>
    /// No MainForm is assigned, so closing the info window does not end the message loop; the
    /// process ends through Environment.Exit in ExitApp.
    /// </summary>
    public class ZTrayApplicationContext : ApplicationContext
    {
        /// <summary>
        /// Created along with the context and reused for info display and exit status. It is also
        /// the Invoke target that lets the worker thread in ExitApp reach the UI thread.
        /// </summary>
        public ZALLATRAForm zallatraWindow = new ZALLATRAForm();
        private ZMenuItems menuItems = new ZMenuItems();
        /// <summary>
        /// Prefix joined with each method's name only for the strings passed to the logger.
        /// </summary>
        private static string className = "ZTrayApplicationContext";
        /// <summary>
        /// Stays null until the first construction; each new instance overwrites it, and
        /// CleanAgentPostUnregsiteration reaches the menus through it.
        /// </summary>
        public static ZTrayApplicationContext appContext = null;
        private static RPALogger logger = RPALogger.GetLogger();
        public RegisterAgentForm registerationScreen;
        private ProxyConfigForm proxyConfig;
        private CustomHelpTip unregisterHelpTip;
        private CustomHelpTip preventLockHelpTip;
        /// <summary>
        /// Full prevention set: ES_CONTINUOUS keeps the state until it is changed, SYSTEM_REQUIRED
        /// blocks sleep and DISPLAY_REQUIRED keeps the display on. The session-lock handler drops
        /// only the display flag.
        /// </summary>
        private NativeUtils.EXECUTION_STATE _activePreventLockFlags = NativeUtils.EXECUTION_STATE.ES_CONTINUOUS | NativeUtils.EXECUTION_STATE.ES_SYSTEM_REQUIRED | NativeUtils.EXECUTION_STATE.ES_DISPLAY_REQUIRED;

        public ZTrayApplicationContext()
        {
            string methodName = className + ".ZTrayApplicationContext";
            logger.Entry(methodName);
            // Assigned before ConfigureZTrayApplicationContext runs, so appContext is already
            // non-null during configuration.
            appContext = this;
            ConfigureZTrayApplicationContext();
        }

        private void ConfigureZTrayApplicationContext()
        {
            string methodName = className + ".ConfigureZTrayApplicationContext";
            logger.Entry(methodName);

            // Assigning Context Menu Actions
            menuItems.connectMenuItem.Click += new EventHandler(ConnectAction);
            menuItems.disconnectMenuItem.Click += new EventHandler(DisconnectAction);
            menuItems.pauseMenuItem.Click += new EventHandler(PauseAction);
            menuItems.resumeMenuItem.Click += new EventHandler(ResumeAction);
            menuItems.setProxyMenuItem.Click += new EventHandler(EditProxyAction); // Setting and editing reflects the current details if configured
            menuItems.editProxyMenuItem.Click += new EventHandler(EditProxyAction); // Setting and editing reflects the current details if configured
            menuItems.registerMenuItem.Click += new EventHandler(RegisterAction);
            menuItems.unregisterMenuItem.Click += new EventHandler(UnregisterAction);
            menuItems.restartMenuItem.Click += new EventHandler(RestartAction);
            menuItems.confFolderMenuItem.Click += new EventHandler(OpenConfFolderAction);
            menuItems.preventLockMenuItem.Click += new EventHandler(PreventLockAction);
            menuItems.enableLockMenuItem.Click += new EventHandler(StopPreventLockAction);
            menuItems.exitMenuItem.Click += new EventHandler(ExitAppAction);
            menuItems.runAsElevate.Click += ElevateAgent;
            menuItems.runAsNonElevate.Click += NonElevateAgent;

            // Assigning Context menu list
            ContextMenu zContextMenu = new ContextMenu();
            // The array order is the display order. Items that don't apply are hidden by
            // RedefineMenus rather than left out, so both entries of every pair are added here.
            zContextMenu.MenuItems.AddRange(new MenuItem[] {
                menuItems.registerMenuItem,
                menuItems.connectMenuItem,
                menuItems.disconnectMenuItem,
                menuItems.pauseMenuItem,
                menuItems.resumeMenuItem,
                menuItems.setProxyMenuItem,
                menuItems.editProxyMenuItem,
                menuItems.unregisterMenuItem,
                menuItems.confFolderMenuItem,
                menuItems.preventLockMenuItem,
                menuItems.enableLockMenuItem,
                menuItems.runAsElevate,
                menuItems.runAsNonElevate,
                menuItems.restartMenuItem,
                menuItems.exitMenuItem
            });

            // Assigning the iconForm and context list to NotifyIcon
            NotifyIcon notifyIcon = new NotifyIcon(new System.ComponentModel.Container()) { Icon = Resources.SystemTrayApp, ContextMenu = zContextMenu, Text = "Evdeza RPA Agent", Visible = true };
            // Double-click goes to NotifyIconDoubleClick, which flags the invocation as manual
            // before showing the window.
            notifyIcon.DoubleClick += new EventHandler(NotifyIconDoubleClick);
            // The process ends with Environment.Exit; on Mono the icon's finalizer then removes the
            // icon through the UI thread and waits for it, which hangs an exit made on that thread.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => GC.SuppressFinalize(notifyIcon);



            // The info window is shown on every start, before the registration check below decides
            // whether it stays visible.
            ShowInfoScreen();
            RedefineMenus();
            // A stored "true" for lastMigrationFailed stops configuration here. The window keeps
            // the state ShowInfoScreen gave it, no session-switch or thread-exit handler is
            // attached, and the saved screen-lock choice is not reapplied. A missing setting
            // yields null and counts as false.
            if (RPASettings.GetValueWithOutDecrypt("lastMigrationFailed", true)?.Equals("true") ?? false)
            {
                return;
            }
            // With a registration key the window stays visible. Without one it is hidden again
            // right after being shown, and RedefineMenus has already made Register the visible
            // entry.
            if (RPAUtils.IsAgentKeyRegistered())
            {
                zallatraWindow.Visible = true;
            }
            else
            {
                zallatraWindow.Visible = false;
            }
            // SystemEvents is static, so this subscription is not tied to any window;
            // OnApplicationThreadExit removes it when the application thread exits.
            SystemEvents.SessionSwitch += new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
            ThreadExit += OnApplicationThreadExit;

            // A missing value counts as false. shouldPreventScreenLock writes the value back, so
            // from here on the setting exists in either state.
            bool initialShouldPrevent = RPASettings.GetValueWithOutDecrypt("preventScreenLock", true)?.Equals("true") ?? false;
            shouldPreventScreenLock(initialShouldPrevent);
            return;
        }
		
        /// <summary>
        /// Recomputes the paired items from live state. The screen-lock pair is left to
        /// shouldPreventScreenLock, and Restart and Exit are never changed here. Call it after any
        /// action that changes connection, execution, proxy or registration state.
        /// </summary>
        public void RedefineMenus()
        {
            string methodName = className + ".RedefineMenus";
            logger.Entry(methodName);
            // Each if/else below shows one item of a pair and hides the other; for example, a live
            // connection leaves only Disconnect visible.
            if (WebSharpDMSConnector.GetInstance().IsConnected())
            {
                menuItems.disconnectMenuItem.Visible = true;
                menuItems.connectMenuItem.Visible = false;
            }
            else
            {
                menuItems.disconnectMenuItem.Visible = false;
                menuItems.connectMenuItem.Visible = true;
            }
            // Pause shows only while commandExeStatus is execute; every other status shows Resume.
            if(ZALLATRAAutomation.GetInstance().commandExeStatus == CommandExeStatus.execute)
            {
                menuItems.pauseMenuItem.Visible = true;
                menuItems.resumeMenuItem.Visible = false;
            }
            else
            {
                menuItems.pauseMenuItem.Visible = false;
                menuItems.resumeMenuItem.Visible = true;
            }
            if (ProxyDetails.GetInstance().IsProxyConfigured())
            {
                menuItems.setProxyMenuItem.Visible = false;
                menuItems.editProxyMenuItem.Visible = true;
            }
            else
            {
                menuItems.setProxyMenuItem.Visible = true;
                menuItems.editProxyMenuItem.Visible = false;
            }
            // Without a key, Connect, Set proxy and Pause keep the visibility chosen above but are
            // disabled. Disconnect, Edit proxy and Resume are not disabled by this block.
            if (RPAUtils.IsAgentKeyRegistered())
            {
                menuItems.registerMenuItem.Visible = false;
                menuItems.unregisterMenuItem.Visible = true;
                menuItems.connectMenuItem.Enabled = true;
                menuItems.setProxyMenuItem.Enabled = true;
                menuItems.pauseMenuItem.Enabled = true;
            }
            else
            {
                menuItems.registerMenuItem.Visible = true;
                menuItems.unregisterMenuItem.Visible = false;
                menuItems.connectMenuItem.Enabled = false;
                menuItems.setProxyMenuItem.Enabled = false;
                menuItems.pauseMenuItem.Enabled = false;
            }
            menuItems.confFolderMenuItem.Visible = false; // Disabling Config folder for production
            // An agent that is not elevated always gets "Run as administrator". An elevated one
            // gets "Run as user" only when the registry entry exists. For example, elevated with
            // no entry hides both.
            if (!RPAUtils.IsRegistryEntryPresent() && RPAUtils.IsCurrentAgentRunningAsElevated())
            {
                menuItems.runAsElevate.Visible = false;
                menuItems.runAsNonElevate.Visible = false;
            }
            else if (RPAUtils.IsRegistryEntryPresent() && RPAUtils.IsCurrentAgentRunningAsElevated())
            {
                menuItems.runAsElevate.Visible = false;
                menuItems.runAsNonElevate.Visible = true;
            }
            else
            {
                menuItems.runAsElevate.Visible = true;
                menuItems.runAsNonElevate.Visible = false;
            }
        }
        /// <summary>
        /// Any exception from the toggle is logged and swallowed, so it does not leave the click
        /// handler.
        /// </summary>
        private void ElevateAgent(object sender, EventArgs e)
        {
            string methodName = className + ".ElevateAgent";
            logger.Entry(methodName);
            try
            {
                RPAUtils.ToggleAgentPrivileges("Elevated");
            }
            catch(Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }
        /// <summary>
        /// Same pattern as ElevateAgent, passing "Non-Elevated".
        /// </summary>
        private void NonElevateAgent(object sender, EventArgs e)
        {
            string methodName = className + ".NonElevateAgent";
            logger.Entry(methodName);  
            try
            {
                RPAUtils.ToggleAgentPrivileges("Non-Elevated");
            }
            catch(Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }




        private void RestartAction(object sender, EventArgs e)
        {
            string methodName = className + ".RestartAction";
            logger.Entry(methodName);  
            // Delegates entirely to the automation singleton; menus are not refreshed here.
            ZALLATRAAutomation.GetInstance().RestartAgent();
        }

        public void ShowInfoScreen()
        {
            string methodName = className + ".ShowInfoScreen";
            logger.Entry(methodName);  


            // Uses the modeless path, so the window is brought forward and the call returns at
            // once.
            ShowFormInFront(this.zallatraWindow);
        }
        private void RegisterAction(object sender, EventArgs e)
        {
            ShowRegisterUI();
        }

        public void ShowRegisterUI()
        {
            string methodName = className + ".ShowRegisterUI";
            logger.Entry(methodName);  

            // An agent that is already registered gets a help tip instead of the form. Refreshing
            // the menus here brings them in line with the registered state.
            if (RPAUtils.IsAgentKeyRegistered())
            {
                RPAUtils.ShowHelpTip("The agent is already registered.", 350, HorizontalAlignment.Center, false, true, true);
                logger.Info(methodName, "Agent is already registered");
                RedefineMenus();
                return;
            }
            // The form is created on first use and kept in the field; later calls reuse it.
            if (registerationScreen == null)
            {
                registerationScreen = new RegisterAgentForm();
                RedefineMenus();
            }
            
            ShowFormInFront(registerationScreen);
        }

        /// <summary>
        /// In modeless mode TopMost is set on and off around Show and Activate, so the form comes
        /// to the front once without staying above other windows. Dialog mode blocks the caller
        /// until the form closes.
        /// </summary>
        public void ShowFormInFront(System.Windows.Forms.Form form, bool showAsDialog = false)
        {
            string methodName = className + ".ShowFormInFront";
            logger.Entry(methodName);  
            if (!showAsDialog)
            {
                form.TopMost = true;
                form.Show();
                form.Activate();
                form.TopMost = false;
                return;
            }
            form.ShowDialog();
        }

        private void UnregisterAction(object sender, EventArgs e)
        {
            string methodName = className + ".UnregisterAction";
            logger.Entry(methodName);  
            
            // The tip only runs code for the right button. Unregister is the only action wired
            // here; the left button has no action in this config.
            CustomHelpTipConfig confirmationCofig = new CustomHelpTipConfig()
            {
                message = "Unregistering an agent will abort all running RPA processes and exit the agent.\n" +
                "You'll need to manually start the agent again if required.",
                leftButtonText = "Cancel",
                rightButtonText = "Unregister",
                rightButtonAction = () => {
                    // Teardown runs on a new thread so the UI thread stays free. It stops the
                    // execution thread, force-stops the run, reports pending sessions as
                    // agentUnregistered, then unregisters; an exception in any step skips the rest
                    // and is only logged.
                    Thread thread = new Thread(() => {
                        try
                        {
                            ZALLATRAAutomation.GetInstance().StopExecutionThread();

                            ZALLATRAAutomation.GetInstance().ForceStopRunExecution(true);
                            ZALLATRAAutomation.GetInstance().SendErrorForPendingSessions(ErrorCode.agentUnregistered);
                            Enrollment.Unregister();
                        }
                        catch(Exception ex)
                        {
                            logger.Exception(methodName, ex);
                        }
                    });
                    thread.Start();
                },
                title = "Evdeza RPA - Unregister agent"
            };

            // Only one confirmation at a time: a live tip is brought forward instead of opening a
            // second, and a disposed one is replaced.
            if(this.unregisterHelpTip == null || this.unregisterHelpTip.IsDisposed)
            {
                this.unregisterHelpTip = new CustomHelpTip(confirmationCofig);
                this.unregisterHelpTip.Show();
            }
            else
            {
                this.unregisterHelpTip.Activate();
            }

        }

        /// <summary>
        /// Closes the connector and calls WritePropertiesInConfFile with no keys and an empty
        /// value. It then refreshes menus through the static appContext and unconfigures desktop
        /// triggers. The status becomes NotRegistered only when the caller passes true.
        /// </summary>
        public void CleanAgentPostUnregsiteration(bool showConnectivityStatus) {
            WebSharpDMSConnector.GetInstance().CloseDMS();
            RPAUtils.WritePropertiesInConfFile(new string[0], "");
            appContext.RedefineMenus();
            DesktopTriggerController.Controller.Unconfigure();
            if(showConnectivityStatus) {
                StatusManager.manager.Status = ConnectivityStatus.NotRegistered;
            }
        }

        private void ConnectAction(object sender, EventArgs e)
        {
            string methodName = className + ".ConnectAction";
            logger.Entry(methodName);  
            RPA_Config rpaConfig = ZALLATRAAutomation.GetInstance().rpaConfig;
            // Uses dms_url, prd, deviceId and agentKey from the current rpaConfig, then starts the
            // ensure timer. RedefineMenus then reads IsConnected at that moment to choose between
            // Connect and Disconnect.
            WebSharpDMSConnector.GetInstance().CreateNewDMSConnection(rpaConfig.dms_url, rpaConfig.prd, rpaConfig.deviceId, rpaConfig.agentKey);
            WebSharpDMSConnector.GetInstance().dmsConnectionEnsureTimer.Start();
            RedefineMenus();
        }

        private void DisconnectAction(object sender, EventArgs e)
        {
            string methodName = className + ".DisconnectAction";
            logger.Entry(methodName);  
            // The ensure timer stops before the connection closes. The status is set to
            // Disconnected by hand, and RedefineMenus then reads IsConnected to show Connect.
            WebSharpDMSConnector.GetInstance().dmsConnectionEnsureTimer.Stop();
            WebSharpDMSConnector.GetInstance().CloseDMS();
            StatusManager.manager.Status = ConnectivityStatus.Disconnected;
            RedefineMenus();
        }

        private void PauseAction(object sender, EventArgs e)
        {
            string methodName = className + ".PauseAction";
            logger.Entry(methodName);  
            // Menus are not refreshed here; the Pause/Resume swap needs a later RedefineMenus call
            // that sees the new commandExeStatus.
            ZALLATRAAutomation.GetInstance().ExecutePauseAction();

        }

        private void ResumeAction(object sender, EventArgs e)
        {
            string methodName = className + ".ResumeAction";
            logger.Entry(methodName);  

            ZALLATRAAutomation.GetInstance().ExecuteResumeAction();

        }

        /// <summary>
        /// Only one proxy form exists at a time: while one is open it is shown again as a dialog
        /// and the new arguments are ignored. The FormClosing handler clears the field, so the next
        /// call builds a fresh form.
        /// </summary>
        public void ShowEditProxyConfiguration(bool callFromRegisterAgent, ProxyInfo unsavedProxyinfo, string urlFromAgentKey)
        {
            string methodName = className + ".EditProxyAction";
            logger.Entry(methodName);  
            if (this.proxyConfig != null)
            {
                ShowFormInFront(this.proxyConfig, true);
                return;
            }

            this.proxyConfig = new ProxyConfigForm(callFromRegisterAgent, unsavedProxyinfo, urlFromAgentKey);

            this.proxyConfig.FormClosing += (sender, closingEvent) =>
            {
                this.proxyConfig = null;
                return;
            };
            
            ShowFormInFront(this.proxyConfig, true);
        }

        private void EditProxyAction(object sender, EventArgs e)
        {
            // Menu-driven edits pass false and no unsaved proxy info, with the configured
            // https_url as the third argument.
            RPA_Config agentConfig = ZALLATRAAutomation.GetInstance().GetRPAConfig();
            ShowEditProxyConfiguration(false, null, agentConfig.https_url);
        }

        private void OpenConfFolderAction(object sender, EventArgs e)
        {
            string methodName = className + ".OpenConfFolderAction";
            logger.Entry(methodName);  
            // Appends a fixed subpath to the roaming application data folder using backslashes and
            // a trailing separator.
            string confFolderInPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Evdeza\\RPA\\";
            OpenFolder(confFolderInPath);

        }

        /// <summary>
        /// Applies and saves one screen-lock choice. It swaps the two menu items and sets the
        /// execution state: the full flags to prevent, or ES_CONTINUOUS alone to clear earlier
        /// requirements. It then saves "true" or "false" so the next start restores it.
        /// </summary>
        private void shouldPreventScreenLock(bool prevent)
        {
            string methodName = className + ".shouldPreventScreenLock";
            logger.Entry(methodName);

            if (prevent)
            {
                logger.Info(methodName, "Preventing screen lock and system sleep.");
                menuItems.preventLockMenuItem.Visible = false;
                menuItems.enableLockMenuItem.Visible = true;
                NativeUtils.SetThreadExecutionState(_activePreventLockFlags);
            }
            else
            {
                logger.Info(methodName, "Allowing screen lock and system sleep.");
                menuItems.preventLockMenuItem.Visible = true;
                menuItems.enableLockMenuItem.Visible = false;
                NativeUtils.SetThreadExecutionState(NativeUtils.EXECUTION_STATE.ES_CONTINUOUS);
            }

            string stringValueToSave = prevent ? "true" : "false";
            RPASettings.UpdateSettingsValue("preventScreenLock", stringValueToSave, true);

            logger.Exit(methodName);
        }

       

        /// <summary>
        /// Reads the saved choice on each event instead of caching it. When prevention is on, lock
        /// drops DISPLAY_REQUIRED, and unlock reapplies the full flags. Other reasons, or
        /// prevention off, change nothing.
        /// </summary>
        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            string methodName = className + ".SystemEvents_SessionSwitch";
            bool isCurrentlyPreventing = RPASettings.GetValueWithOutDecrypt("preventScreenLock", true)?.Equals("true") ?? false;

            logger.Info(methodName, $"Session switch event: {e.Reason}, Current PreventScreenLock Setting: {isCurrentlyPreventing}");

            if (isCurrentlyPreventing)
            {
                switch (e.Reason)
                {
                    case SessionSwitchReason.SessionLock:
                        logger.Info(methodName, "Session locked. Modifying execution state to allow display to turn off.");
                        NativeUtils.EXECUTION_STATE flagsOnLock = NativeUtils.EXECUTION_STATE.ES_CONTINUOUS;
                        // Preserve SYSTEM_REQUIRED if it was part of the original active flags
                        if ((_activePreventLockFlags & NativeUtils.EXECUTION_STATE.ES_SYSTEM_REQUIRED) != 0)
                        {
                            // With the default active flags, flagsOnLock becomes ES_CONTINUOUS |
                            // ES_SYSTEM_REQUIRED, so the system stays awake while the display may
                            // turn off.
                            flagsOnLock |= NativeUtils.EXECUTION_STATE.ES_SYSTEM_REQUIRED;
                        }
                        // DISPLAY_REQUIRED must be OFF here for the display to allow screen to turn off
                        NativeUtils.SetThreadExecutionState(flagsOnLock);
                        break;
                    case SessionSwitchReason.SessionUnlock:
                        logger.Info(methodName, "Session unlocked. Restoring full prevent screen lock state.");
                        if (isCurrentlyPreventing) // Double check setting before re-applying full flags
                        {
                             NativeUtils.SetThreadExecutionState(_activePreventLockFlags);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Removal works with a new delegate because delegates to the same method on the same
        /// instance compare equal.
        /// </summary>
        private void OnApplicationThreadExit(object sender, EventArgs e)
        {
            string methodName = className + ".OnApplicationThreadExit";
            logger.Info(methodName, "Application thread exiting. Unsubscribing from session events.");
            SystemEvents.SessionSwitch -= new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
        }

        private void PreventLockAction(object sender, EventArgs e)
        {
            CustomHelpTipConfig confirmationCofig = new CustomHelpTipConfig()
            {
                message = "Continuing will prevent the screen from automatically locking while the agent is running. You can still lock the screen manually.",
                leftButtonText = "Cancel",
                rightButtonText = "Continue",
                rightButtonAction = () => {
                    // Prevention is applied only through this confirmation button, while
                    // StopPreventLockAction turns it off without asking.
                    shouldPreventScreenLock(true);
                }
            };

            // Same single-instance rule as the unregister confirmation.
            if(this.preventLockHelpTip == null || this.preventLockHelpTip.IsDisposed)
            {
                this.preventLockHelpTip = new CustomHelpTip(confirmationCofig);
                this.preventLockHelpTip.Show();
            }
            else
            {
                this.preventLockHelpTip.Activate();
            }
        }

        private void StopPreventLockAction(object sender, EventArgs e)
        {
            shouldPreventScreenLock(false);
        }

        /// <summary>
        /// The flag is set before ShowInfoScreen and CheckForUpdateAvailable run, so both see a
        /// manual invocation.
        /// </summary>
        private void NotifyIconDoubleClick(object Sender, EventArgs e)
        {
            string methodName = className + ".NotifyIconDoubleClick";
            logger.Entry(methodName);  
            zallatraWindow.isManualInvocation = true;
            this.ShowInfoScreen();
            zallatraWindow.CheckForUpdateAvailable();
        }

        private void ExitAppAction(System.Object Sender, EventArgs e) {
            // Disabled at once, so a second click cannot start another exit sequence while the
            // delayed one is pending.
            menuItems.exitMenuItem.Enabled = false;
            ExitingAgent();
        }

        /// <summary>
        /// The await returns control to the UI thread, which can show the exit message for about a
        /// second. The shutdown work then moves to a worker thread in NotifyErrorAndExitApp.
        /// </summary>
        public async void ExitingAgent() {
            string methodName = className + ".ExitingAgent";
            logger.Entry(methodName);
            ShowExitInfo("Exiting the agent...");
 
            await Task.Delay(1000);
            NotifyErrorAndExitApp();
        }

        /// <summary>
        /// Sets the message before switching the status to Exit, then brings the window forward and
        /// leaves it TopMost, unlike ShowFormInFront. It touches the form, so it runs on the UI
        /// thread; ExitApp reaches it through Invoke.
        /// </summary>
        private void ShowExitInfo(string exitMessage) {
            zallatraWindow.exitStatusMessage = exitMessage;
            StatusManager.manager.Status = ConnectivityStatus.Exit;
            zallatraWindow.Show();
            zallatraWindow.Activate();
            zallatraWindow.TopMost = true;
        }

        public void NotifyErrorAndExitApp()
        {
            string methodName = className + ".NotifyErrorAndExitApp";
            logger.Entry(methodName);  

            // Shutdown runs off the UI thread. The Invoke calls in ExitApp need the UI thread
            // free, which it is because this method returns right after starting the thread.
            Thread thread = new Thread(() => {

                ZALLATRAAutomation automation = ZALLATRAAutomation.GetInstance();
                // Passes true to ForceStopRunExecution only when isNetworkAvailable is set;
                // otherwise the call without an argument is used.
                if(automation.isNetworkAvailable) {
                    automation.ForceStopRunExecution(true);
                } else {
                    automation.ForceStopRunExecution();
                }
                
                // The server is notified before ExitApp, which ends the process.
                automation.NotifyErrorToServer(ErrorCode.agentExited);
                ExitApp();
            });
            thread.Start();
        }

        /// <summary>
        /// Shutdown order: an optional status update on the UI thread, removing the keystroke hook,
        /// quitting all web drivers, the current command's drivers and queued-command traces, then
        /// a final log line and Environment.Exit(0). Any exception goes to the catch, which still
        /// logs and exits with code 0, so the process ends either way.
        /// </summary>
        public void ExitApp(bool toShowExitInfo = true) {
            string methodName = className + ".ExitApp";
            logger.Entry(methodName);  
            try
            {
                if(toShowExitInfo) {
                    // Invoke blocks this thread until the UI thread has applied the message, so
                    // each status shows before the next step starts.
                    zallatraWindow.Invoke(new Action(() => {
                        ShowExitInfo("Quitting the web drivers...");
                    }));
                }

                KeyStrokeListener.Listener.UnHookKeyStrokeApi();

                ZALLATRA.WebAutomation.WebDriverManager.QuitAllWebdriversOpened();

                // The null-conditional chain skips the call when there is no command in progress
                // or it has no driver info.
                ZALLATRAAutomation.GetInstance()?.commandInProgress?.driverInfo?.QuitAllRunningDrivers();
                ZALLATRAAutomation.GetInstance().CleanTracesOfQueueCommands(); // To close browsers forcefully incase user cancels from the notifications shown

                if(toShowExitInfo) {
                    zallatraWindow.Invoke(new Action(() => {
                        ShowExitInfo("Exited successfully");
                    }));
                }
                // The closing log line is written first because Environment.Exit does not return.
                RPALogger.GetLogger().WriteLogOpenOrEndMsg(false, false);
                Environment.Exit(0);
            }
            catch(Exception ex)
            {
                logger.Exception(methodName, ex);
                RPALogger.GetLogger().WriteLogOpenOrEndMsg(false, false);
                Environment.Exit(0);
            }
        }

        //Function to open Directory
        private void OpenFolder(string folderPath)
        {
            string methodName = className + ".OpenFolder";
            logger.Entry(methodName);  
            // An existing folder opens in Explorer with its path passed as the argument; a missing
            // one is reported in a message box instead.
            if(System.IO.Directory.Exists(folderPath))
            {
                Process.Start(new ProcessStartInfo(){
                    Arguments = folderPath,
                    FileName = "explorer.exe"
                });
            }
            else
            {
                MessageBox.Show(String.Format("{0} Directory does not exist!",folderPath));
            }
        }
    }
}
