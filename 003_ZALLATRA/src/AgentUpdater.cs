/*
 * Checks the server for the latest agent version, keeps the stored agent display name in sync, and
 * then decides whether to update on its own, ask the user to update, or only tell the server that
 * an update exists. An automatic update first drains the in-memory command queue, then downloads
 * directly or shows an intimation form. A manual update stops execution and reports errors for
 * in-progress sessions. A download is checked with SHA-256 against the server checksum and then
 * hands off to an elevated updater process before the app exits. Any failure goes to rollback.
 * updateType, downloadurl, checkSum and latestVersion are set by Handle and read by every later
 * step.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.IO.Compression;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Net;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;

namespace ZALLATRA
{
    /// <summary>
    /// Holds the update state for one agent process and drives the check → pre-processing →
    /// download → install steps, or the rollback when any step fails.
    /// </summary>
    class AgentUpdater
    {
        /// <summary>
        /// Shared instance created on first GetInstance call. RollBackTheUpdate clears
        /// updateFlagEnabled on this object instead of on this, so the two are the same only when
        /// the caller came from GetInstance.
        /// </summary>
        private static AgentUpdater autoUpdate = null;

        private static RPALogger logger = RPALogger.GetLogger();
        private static string classname = "AgentUpdater";
        /// <summary>
        /// Chooses the branch in pre-processing, DownloadAgent, InitiateRollBackActivity and
        /// RollBackTheUpdate, and is also passed as an integer argument to the updater process.
        /// </summary>
        private UpdateType updateType;
        /// <summary>
        /// Set to true as soon as update pre-processing starts. Cleared by RollBackTheUpdate, or
        /// when the mandatory-update dialog closes without its Update button being clicked.
        /// </summary>
        public bool updateFlagEnabled = false;
        public string AgentName;
        /// <summary>
        /// Set by Handle from the server response. StartUpdater takes the downloaded file's name
        /// and extension from it, and ShouldUpdateManually returns false while it is null.
        /// </summary>
        public string downloadurl { get; set; }
        /// <summary>
        /// Replaced by a new unsignalled manual-reset handle on each pre-processing call. The
        /// queue-drain loop waits on it and RollBackTheUpdate sets it to null.
        /// </summary>
        public EventWaitHandle autoUpdateEventWaitHandle;

        /// <summary>
        /// Returns the shared instance, creating it on the first call.
        /// </summary>
        public static AgentUpdater GetInstance()
        {
            if (autoUpdate == null)
            {
                autoUpdate = new AgentUpdater();
            }
            return autoUpdate;
        }

        public Version latestVersion = Version.Parse("1.0.0.0");
        /// <summary>
        /// Kept as an Action so pre-processing can pass it to zallatraInst.Invoke and show the
        /// intimation form away from the worker thread.
        /// </summary>
        public Action invokeIntimatorForm;
        public AgentUpdater()
        {
            invokeIntimatorForm = ShowUpdaterForm;
        }

        private void ShowUpdaterForm()
        {
            AutoUpdateIntimator f = new AutoUpdateIntimator();
            ZTrayApplicationContext.appContext.ShowFormInFront(f);
        }
        

        /// <summary>
        /// Only 1 maps to MANUAL_UPDATE. Any other value, for example 0 or 2, maps to AUTO_UPDATE.
        /// </summary>
        public void SetUpdateType(int updateType)
        {
            this.updateType = updateType == 1 ? UpdateType.MANUAL_UPDATE : UpdateType.AUTO_UPDATE;
        }

        public UpdateType GetUpdateType()
        {
            return updateType;
        }

        /// <summary>
        /// Sends a GET to the agent's autoupgradecheck endpoint and hands the body to a new thread.
        /// That thread may block for minutes in the queue drain or a modal dialog. When
        /// isScheduleCall is true, only the agent-status refresh after the name sync is skipped.
        /// </summary>
        public async void Handle(bool isScheduleCall = false)
        {
            ZALLATRAResponse response = null;
            string loggername = classname + ".Handle";
            logger.Entry(loggername);
            try
            {
                RPA_Config rpaConfig = ZALLATRAAutomation.GetInstance().GetRPAConfig();

                string endurl = string.Format("/api/agents/{0}/autoupgradecheck", rpaConfig.agentId);
                HttpRequestConfig httpReqConfig = new HttpRequestConfig()
                {
                    endUrl = endurl,
                    requestType = RequestType.get
                };
                HttpClientController httpClientController = new HttpClientController(httpReqConfig);
                ZALLATRAResponse updateResponse = await httpClientController.HttpRequestHandler();
                response = updateResponse;
                // A null response, a null body and an empty body all take the "AutoUpgrade API
                // failed" branch, so nothing else is changed.
                if (response?.response?.Length > 0)
                {
                    Thread autoUpdateThread = new Thread(() =>
                    {
                        // A body that fails to deserialize, or that has no agent object, ends the
                        // thread before any name, version or setting is touched.
                        AutoUpdateModel autoUpdateData = RPAUtils.Deserialize<AutoUpdateModel>(response.response);
                        if (autoUpdateData == null || autoUpdateData.agent == null)
                        {
                            return;
                        }
                        AgentName = autoUpdateData.agent.display_name;
                        if (AgentName != null)
                        {
                            // The stored name is read without decryption. When no name is stored,
                            // the server's name is inserted. When it differs, it is updated and
                            // pushed to the info screen. When it is equal, nothing changes.
                            string temp = GeneralMap.GetKeyWithOutDecrypt("agentname");
                            if (temp != null)
                            {
                                if (!temp.Equals(AgentName))
                                {
                                    GeneralMap.UpdateKey("agentname", temp, AgentName);
                                    ZALLATRAAutomation.agentName = AgentName;
                                    ZALLATRAAutomation.GetInstance().zallatraInst.ChangeInfoScreenAgentName();
                                }
                            }
                            else
                            {
                                GeneralMap.InsertKey("agentname", AgentName);
                            }
                            if (!isScheduleCall)
                            {
                                RPAUtils.RefreshAgentStatus();
                            }
                        }
                        // A missing url means the server offers no update. A url with no checksum
                        // also stops here, because StartUpdater would have nothing to verify the
                        // download against.
                        if (autoUpdateData.url != null)
                        {
                            if (autoUpdateData.checkSum != null)
                            {
                                checkSum = autoUpdateData.checkSum;
                            }
                            else
                            {
                                logger.Error(loggername, "Checksum keys are not available. Hence terminating the update.", false);
                                return;
                            }
                            downloadurl = autoUpdateData.url;
                            Version minSupportedVersion = Version.Parse("1.0.0.0");
                            if (autoUpdateData.agent.minimum_support_version != null)
                            {
                                RPASettings.UpdateSettingsValue("minimumSupportVersion", autoUpdateData.agent.minimum_support_version, true);
                                minSupportedVersion = Version.Parse(autoUpdateData.agent.minimum_support_version + ".0");
                            }
                            if (autoUpdateData.agent.latest_version != null)
                            {
                                latestVersion = Version.Parse(autoUpdateData.agent.latest_version + ".0");
                            }
                            // Equal means up to date. A running build newer than the server's
                            // latest goes to NotifyUpgradedAgent. Only an older build continues to
                            // the update decision.
                            Version assemblyVersion = Assembly.GetEntryAssembly().GetName().Version;
                            if (assemblyVersion == latestVersion)
                            {
                                logger.Info(loggername, "Your agent is Up to Date", false);
                                return;
                            }
                            if (assemblyVersion > latestVersion)
                            {
                                NotifyUpgradedAgent();
                                return;
                            }
                            // Update without a prompt only when the server enables auto_upgrade
                            // and RPAUtils.IsAutoUpdatable agrees. Every other case goes to the
                            // prompt logic, with the server flag passed along so the message can
                            // tell the two cases apart.
                            bool autoUpdate = autoUpdateData.agent.auto_upgrade;
                            if (autoUpdate)
                            {
                                if (RPAUtils.IsAutoUpdatable())
                                {
                                    InitiateUpdatePreProcessingActivityAndUpdateIfRequired(UpdateType.AUTO_UPDATE, false);
                                    return;
                                }
                                else
                                {
                                    ShowUpdatePromptIfVersionIsBelowMinSupportedVersion(assemblyVersion, latestVersion, minSupportedVersion, autoUpdate);
                                    return;
                                }
                            }
                            else
                            {
                                ShowUpdatePromptIfVersionIsBelowMinSupportedVersion(assemblyVersion, latestVersion, minSupportedVersion, autoUpdate);
                            }
                        }
                        else
                        {
                            // With no url, a connection that was held back for a minimum-version
                            // mismatch is released. The running version, as three parts, is stored
                            // as the minimum supported version, the flag is cleared, and DMS
                            // reconnects with the stored config.
                            logger.Info(loggername, "Agent considered uptodate since update URL is not available", false);
                            if(ZALLATRAAutomation.restrictConnection == true)
                            {
                                RPASettings.UpdateSettingsValue("minimumSupportVersion", Assembly.GetEntryAssembly().GetName().Version.ToString(3), true);
                                ZALLATRAAutomation.restrictConnection = false;
                                logger.Info(loggername, "Reconnecting agent since DMS connection is blocked due to minimum supported version mismatch.", false);
                                WebSharpDMSConnector.GetInstance().CreateNewDMSConnection(rpaConfig.dms_url, rpaConfig.prd, rpaConfig.deviceId, rpaConfig.agentKey);
                            }
                            
                        }
                    });
                    // The thread is started and not joined, so Handle returns after the HTTP call
                    // while the decision runs in the background.
                    autoUpdateThread.Start();
                }
                else
                {
                    logger.Info(loggername, "AutoUpgrade API failed", false);
                }
            }
            catch (Exception e)
            {
                logger.Exception(loggername, e);
            }
        }

        /// <summary>
        /// For AUTO_UPDATE the second argument is ignored. For MANUAL_UPDATE, true means the
        /// download waits for the user's click on the mandatory-update dialog, with DMS closed
        /// meanwhile. False means the download starts right here.
        /// </summary>
        public void InitiateUpdatePreProcessingActivityAndUpdateIfRequired(UpdateType updateType, bool downloadAfterUserConfirmation)
        {
            string loggername = classname + ".InitiateUpdatePreProcessingActivityAndUpdateIfRequired";
            logger.Entry(loggername);
            try
            {
                this.updateType = updateType;
                autoUpdateEventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
                updateFlagEnabled = true;
                ZALLATRAAutomation zallatraAutomation = ZALLATRAAutomation.GetInstance();
                if (updateType == UpdateType.AUTO_UPDATE)
                {
                    // Queued commands that have not started are dropped, and then the loop waits
                    // until the running ones finish. Each round waits up to 60 s or until the
                    // handle is signalled, then resets it so the next round waits again. With no
                    // signal, a command that ends at 90 s is noticed at 120 s.
                    if (!zallatraAutomation.IsRpaCommandListEmpty())
                    {
                        zallatraAutomation.RemoveUnprocessedCommandsFromInMemQueue();
                        logger.Info(loggername, "Removed unprocessed run commands.", false);
                        while (!zallatraAutomation.IsRpaCommandListEmpty())
                        {
                            autoUpdateEventWaitHandle.WaitOne(60000);
                            autoUpdateEventWaitHandle.Reset();
                        }
                        logger.Info(loggername, "Ready to show Auto update UI", false);
                    }
                    // Only the exact stored string "true" skips the intimation form and downloads
                    // at once. A missing value or any other text shows the form.
                    bool isUpdateIntimateFormSkipped = RPASettings.GetValueWithOutDecrypt("autoUpdateIntimateFormSkipped", true)?.Equals("true") ?? false;
                    if (isUpdateIntimateFormSkipped)
                    {
                        DownloadAgent(downloadurl);
                    }
                    else
                    {
                        zallatraAutomation.zallatraInst.Invoke(invokeIntimatorForm);
                    }
                }
                else
                {
                    // Execution is stopped before any error is sent. Any commands still listed get
                    // manualUpdatePending when the download waits for the user, or
                    // manualUpdateInProgress when it starts now.
                    zallatraAutomation.StopExecutionThread();
                    if (!zallatraAutomation.IsRpaCommandListEmpty())
                    {
                        ErrorCode error = downloadAfterUserConfirmation ? ErrorCode.manualUpdatePending : ErrorCode.manualUpdateInProgress;
                        SendErrorForTheProcessingSessions(error);
                    }
                    if (!downloadAfterUserConfirmation)
                    {
                        DownloadAgent(downloadurl);
                    }
                    else
                    {
                        // While waiting for the user's click, the DMS connection stays closed.
                        // RollBackTheUpdate opens it again with the same session.
                        WebSharpDMSConnector.GetInstance().CloseDMS();
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception during pre-processing, including one thrown by a direct
                // DownloadAgent call before its first await, sends the update into rollback.
                logger.Exception(loggername, e);
                InitiateRollBackActivity();
            }
        }

        /// <summary>
        /// Called only when the command list is non-empty, and reads commandInProgress. A RUN is
        /// force-stopped and its error sent through the run path. Any other operation gets its
        /// error through DMS with its stored message and is then aborted, as a config operation
        /// when it is CONFIG and as a recording otherwise.
        /// </summary>
        private void SendErrorForTheProcessingSessions(ErrorCode error)
        {
            string loggerName = classname + ".SendErrorForTheProcessingSessions";
            logger.Entry(loggerName);
            ZALLATRAAutomation zallatraAutomation = ZALLATRAAutomation.GetInstance();
            if (zallatraAutomation.commandInProgress.operation == "RUN")
            {
                zallatraAutomation.ForceStopRunExecution(true);
                zallatraAutomation.SendErrorForTheCommandInProgress(error);
            }
            else
            {
                zallatraAutomation.SendErrorThroughDMS(zallatraAutomation.commandInProgress.dmsMessage, error);
                if (zallatraAutomation.commandInProgress.operation == "CONFIG")
                {
                    // The config abort runs under lockConfigTimer, so it does not overlap other
                    // code that takes the same lock.
                    lock (zallatraAutomation.lockConfigTimer)
                    {
                        zallatraAutomation.AbortConfigOperation(zallatraAutomation.commandInProgress);
                    }
                }
                else
                {
                    zallatraAutomation.AbortRecordingOperation(zallatraAutomation.commandInProgress, true);
                }
            }
        }

        /// <summary>
        /// Picks one of four outcomes. With auto update allowed by the server but not possible
        /// here, a build below the minimum is told that admin rights are missing and must update.
        /// Otherwise autoUpdateEnabledNoAdminPrivilege is sent to the server. With auto update off,
        /// a build below the minimum gets BelowMinimumVersion status and must update. Otherwise
        /// updateAvailable is sent.
        /// </summary>
        public void ShowUpdatePromptIfVersionIsBelowMinSupportedVersion(Version assemblyVersion, Version latest_version, Version minSupportVersion, bool autoUpdate)
        {
            string loggername = classname + ".ShowUpdatePromptIfVersionIsBelowMinSupportedVersion";
            logger.Entry(loggername);
            string message = "";
            if (autoUpdate)
            {
                if (assemblyVersion < minSupportVersion)
                {
                    logger.Info(loggername, "Agent version is lower than min version need to update", false);
                    message = "Your user account doesn't have administrator privileges to enable auto-update. Your agent version is older than the minimum supported version. Please click the \"Update\" button to manually update the agent.";
                }
                else
                {
                    logger.Info(loggername, "There is no administartor privilege to perform auto update of latest version.", false);
                    NotifyServerAndShowManualUpdateLink(ErrorCode.autoUpdateEnabledNoAdminPrivilege, ErrorConstants.GetErrorMsg(ErrorCode.autoUpdateEnabledNoAdminPrivilege));
                    return;
                }
            }
            else
            {
                if (assemblyVersion < minSupportVersion)
                {
                    logger.Info(loggername, "Agent version is lower than min version. Auto update is false", false);
                    // Marking the status as BelowMinimumVersion happens only in the
                    // auto-update-off branch. The auto-update branch with a build below the
                    // minimum leaves the status unchanged.
                    StatusManager.manager.Status = ConnectivityStatus.BelowMinimumVersion;
                    message = "Your agent version is lower than minimum supported version. Please click the \"Update\" button to manually update the agent.";
                }
                else
                {
                    logger.Info(loggername, "Agent version is greater than min version and auto update is false", false);
                    NotifyServerAndShowManualUpdateLink(ErrorCode.updateAvailable, ErrorConstants.GetErrorMsg(ErrorCode.updateAvailable));
                    return;
                }
            }
            // Pre-processing runs first, stopping execution, reporting in-progress sessions and
            // closing DMS. Only then does the dialog appear, and its Update button starts the
            // download.
            InitiateUpdatePreProcessingActivityAndUpdateIfRequired(UpdateType.MANUAL_UPDATE, true);
            ShowMandatoryUpdateHelpTip(message);
        }

        /// <summary>
        /// Turns NO_UPDATE into MANUAL_UPDATE, so ShouldUpdateManually can report the pending
        /// update later. It then sends a NOTIFY_UPDATE message with the given code and text, and
        /// refreshes the agent status.
        /// </summary>
        private void NotifyServerAndShowManualUpdateLink(ErrorCode errorCode, string message)
        {
            string loggername = classname + ".NotifyServerAndShowManualUpdateLink";
            logger.Entry(loggername);
            if (updateType == UpdateType.NO_UPDATE)
            {
                updateType = UpdateType.MANUAL_UPDATE;
            }
            NotifyServer notifyServer = new NotifyServer()
            {
                agent_id = ZALLATRAAutomation.GetInstance().rpaConfig.agentId,
                opr = "NOTIFY_UPDATE",
                errorResult = new ErrorResult()
                {
                    error_code = (int)errorCode,
                    message = message,
                    status = "error"
                }
            };
            // Null-valued and default-valued members are left out of the JSON sent over DMS.
            string jsondata = RPAUtils.Serialize(notifyServer, Newtonsoft.Json.NullValueHandling.Ignore, Newtonsoft.Json.DefaultValueHandling.Ignore);
            WebSharpDMSConnector.GetInstance().SendData(jsondata);
            RPAUtils.RefreshAgentStatus();
        }

        /// <summary>
        /// Asks the server for the latest version again on a new thread. Only when it equals this
        /// build does it post AGENT_UPGRADED with that version. Menus are redefined on the calling
        /// thread at once, without waiting for the post.
        /// </summary>
        public void NotifyUpgradedAgent()
        {
            string loggername = classname + ".NotifyUpgradedAgent";
            logger.Entry(loggername);
            try
            {
                // An async lambda used as a ThreadStart runs as async void. The thread ends at the
                // first await, and the inner try/catch is what logs failures in the continuation.
                System.Threading.Thread thread = new System.Threading.Thread(async () =>
                {
                    try
                    {
                        RPA_Config rpaConfig = ZALLATRAAutomation.GetInstance().GetRPAConfig();
                        ZALLATRAAutomation.GetInstance().httpReqConfig = rpaConfig;
                        // An agent id shorter than two characters, or a missing config, counts as
                        // not registered, and no request is sent.
                        if (rpaConfig == null || !(rpaConfig.agentId?.Length > 1))
                        {
                            logger.Info(loggername, "Agent is not registered", false);
                        }
                        else
                        {
                            string endUrl = string.Format("/api/agents/{0}/autoupgradecheck", rpaConfig.agentId);
                            HttpRequestConfig httpReqConfig1 = new HttpRequestConfig()
                            {
                                endUrl = endUrl,
                                requestType = RequestType.get
                            };
                            HttpClientController httpClientController1 = new HttpClientController(httpReqConfig1);
                            ZALLATRAResponse updateResponse = await httpClientController1.HttpRequestHandler();
                            if (updateResponse != null &&
                                    updateResponse.response?.Length > 0)
                            {
                                AutoUpdateModel autoUpdateData = RPAUtils.Deserialize<AutoUpdateModel>(updateResponse.response);
                                if (autoUpdateData != null && autoUpdateData.agent != null)
                                {
                                    Version assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
                                    string latest_version = autoUpdateData.agent.latest_version;
                                    if (latest_version != null)
                                    {
                                        latestVersion = Version.Parse(latest_version + ".0");
                                        // Only an exact match posts. A build newer than the
                                        // server's latest is not reported.
                                        if (assemblyVersion == latestVersion)
                                        {
                                            Dictionary<string, string> payload = new Dictionary<string, string>()
                                                {
                                                    { "version", latest_version }
                                                };
                                            // The zuid is included only for a manual update. The
                                            // body becomes
                                            // {"payload":{"version":…,"zuid":…},"meta":{}}.
                                            if (updateType == UpdateType.MANUAL_UPDATE)
                                            {
                                                payload.Add("zuid", rpaConfig.zuid);
                                            }
                                            Dictionary<string, Object> responseData = new Dictionary<string, Object>
                                                {
                                                    {
                                                        "payload", payload
                                                    },
                                                    { "meta", new Dictionary<string, string> () }
                                                };
                                            string data = RPAUtils.Serialize(responseData, NullValueHandling.Ignore, DefaultValueHandling.Ignore);
                                            var content = new StringContent(data, Encoding.UTF8, "application/json");
                                            string endurl = string.Format("/api/agents/{0}/executedtasks/AGENT_UPGRADED", rpaConfig.agentId);
                                            HttpRequestConfig httpReqConfig = new HttpRequestConfig()
                                            {
                                                endUrl = endurl,
                                                requestType = RequestType.post,
                                                rawData = content
                                            };
                                            HttpClientController httpClientController = new HttpClientController(httpReqConfig);
                                            await httpClientController.HttpRequestHandler();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Exception(loggername, e);
                    }
                });
                thread.Start();
                ZTrayApplicationContext.appContext.RedefineMenus();
            }
            catch (Exception e)
            {
                logger.Exception(loggername, e);
            }
        }

        /// <summary>
        /// Manual updates show the Updating status first. The update folder is deleted and
        /// recreated, so StartUpdater's extraction and its first-.msi lookup see only this
        /// download. A failed download leads to rollback when automatic, and to the error form when
        /// manual.
        /// </summary>
        public async void DownloadAgent(string url)
        {
            string loggername = classname + ".DownloadAgent";
            logger.Entry(loggername);
            if (updateType == UpdateType.MANUAL_UPDATE)
            {
                StatusManager.manager.Status = ConnectivityStatus.Updating;
            }
            try
            {
                string updateZipLoc = RPAUtils.GetUpdateFolderPath();
                if (Directory.Exists(updateZipLoc))
                {
                    Directory.Delete(updateZipLoc, true);
                }
                Directory.CreateDirectory(updateZipLoc);
                logger.Info(loggername, "Update download started :" + url, false);

                // The body is streamed to a file in the update folder named after the last segment
                // of the url. For example, …/agent.zip is saved as agent.zip.
                HttpClientController httpClientController = new HttpClientController(new HttpRequestConfig()
                {
                    url = url,
                    requestType = RequestType.get,
                    readAsStream = true,
                    desFilePath = updateZipLoc + "/" + Path.GetFileName(url)
                });

                ZALLATRAResponse response = await httpClientController.HttpRequestHandler();
                // Only the status "Success" counts. The config file is copied before StartUpdater
                // runs, and any other result removes the partial folder.
                if (response?.status == "Success")
                {
                    logger.Info(loggername, "Download completed!", false);
                    RPAUtils.CopyConfigFile();
                    StartUpdater();
                }
                else
                {
                    if (Directory.Exists(updateZipLoc))
                    {
                        Directory.Delete(updateZipLoc, true);
                    }
                    if (updateType == UpdateType.AUTO_UPDATE)
                    {
                        InitiateRollBackActivity();
                    }
                    else
                    {
                        // The form gets "NotFound" only when the status is "pageNotFound" and the
                        // code matches HttpStatusCode.NotFound by name. Every other failure passes
                        // null.
                        if (response?.status?.Equals("pageNotFound") ?? false)
                        {
                            bool notfound = response?.code?.Equals(HttpStatusCode.NotFound.ToString()) ?? false;
                            if (notfound)
                            {
                                ShowRollBackForm(response.code);
                            }
                            else
                            {
                                ShowRollBackForm(null);
                            }
                        }
                        else
                        {
                            ShowRollBackForm(null);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Exception(loggername, e);
                InitiateRollBackActivity();
            }
        }

        /// <summary>
        /// Finds the installer, checks its hash and launches the updater. A .zip is extracted in
        /// place and its first .msi is used. Any other file is used as the installer itself, and
        /// RPAAgentUpdater.exe is copied from the install folder to the update folder. A checksum
        /// mismatch or any exception leads to rollback.
        /// </summary>
        private void StartUpdater()
        {
            string logReference = classname + ".StartUpdater";
            try
            {
                string updateZipLoc = RPAUtils.GetUpdateFolderPath();
                string extension = Path.GetExtension(downloadurl);
                string msiLoc = updateZipLoc + "\\" + Path.GetFileName(downloadurl);

                ProcessStartInfo startInfoo = new ProcessStartInfo();
                string updaterLoc = (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Evdeza", "RPAAgent", "update", "RPAAgentUpdater.exe")).ToString();

                if (extension.Equals(".zip"))
                {
                    string zipPath = updateZipLoc + "\\" + Path.GetFileName(downloadurl);
                    logger.Info(logReference, "Extracting :" + zipPath + " To :" + updateZipLoc, false);

                    ZipFile.ExtractToDirectory(zipPath, updateZipLoc);
                    msiLoc = Directory.GetFiles(updateZipLoc, "*.msi")[0];
                }
                else
                {
                    File.Copy(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\RPAAgentUpdater.exe", updaterLoc, true);
                }

                // BitConverter produces uppercase hex and the server value may use either case, so
                // both sides are lowercased. A null hash from a failed read, or a missing
                // checkSum, counts as a mismatch.
                string downloadedCheckSum = GetHashSha256(msiLoc);
                if (downloadedCheckSum == null || !downloadedCheckSum.ToLower().Equals(checkSum?.ToLower()))
                {
                    logger.Error(logReference, "Checksum value has mismatch. Hence rolling back the update.", false);
                    InitiateRollBackActivity();
                    return;
                }

                // UseShellExecute ends up true, which Verb needs so that "runas" starts the
                // updater elevated.
                startInfoo.FileName = updaterLoc;
                startInfoo.UseShellExecute = false;
                startInfoo.RedirectStandardOutput = false;
                startInfoo.Verb = "runas";
                startInfoo.UseShellExecute = true;

                string processId = Process.GetCurrentProcess().Id.ToString();
                // The separator of the platform: a trailing "\" would escape the next space in Mono's
                // POSIX splitting of the argument string.
                string updateFolderPath = (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Evdeza", "RPAAgent", "update")) + Path.DirectorySeparatorChar;
                // Shadows the field with its integer value as text, so the updater receives the
                // update kind as a number.
                string updateType = ((int)this.updateType).ToString();
                string installedLoc = Assembly.GetEntryAssembly().Location;
                string curVersion = Assembly.GetEntryAssembly().GetName().Version.ToString(3);
                startInfoo.Arguments = processId + " " + QuoteArg(updateFolderPath) + " " + updateType + " " + QuoteArg(installedLoc) + " " + curVersion;
                using (Process exeProcess = Process.Start(startInfoo))
                {
                    // Besides the updater, UninstallAgentLauncher.exe from the running assembly's
                    // folder is started with "update". The permission check file is then deleted
                    // and DMS is closed before the exit.
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    string uninstalllauncherLoc = (Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "UninstallAgentLauncher.exe")).ToString();
                    startInfo.FileName = uninstalllauncherLoc;
                    startInfo.Arguments = "update";
                    Process.Start(startInfo);
                    RPAUtils.DeletePermissionCheckFile();
                    WebSharpDMSConnector.GetInstance().CloseDMS();
                    // The updater has been started with this process id, so the app exits here to
                    // release its files before installation. The exit runs on the UI thread: under
                    // Mono, Environment.Exit from this worker thread often left the finalizer thread
                    // blocked, and shutdown waited out Mono's 40 s finalizer timeout or longer.
                    ZALLATRAAutomation.GetInstance().zallatraInst.Invoke((Action)(() => ZTrayApplicationContext.appContext.ExitApp(true)));
                }
            }
            catch (Exception e)
            {
                logger.Exception(logReference, e);
                InitiateRollBackActivity();
            }
        }

        public bool ShouldUpdateManually()
        {
            if (Assembly.GetEntryAssembly().GetName().Version < latestVersion && downloadurl != null)
            {
                if (updateType == UpdateType.MANUAL_UPDATE || isRolledBackFromAutoUpdate)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Set only by the auto branch of RollBackTheUpdate, and nothing here clears it. After one
        /// failed auto update, later prompts treat the update as manual.
        /// </summary>
        private bool isRolledBackFromAutoUpdate = false;
        /// <summary>
        /// Automatic updates recover silently through RollBackTheUpdate. Every other update type
        /// shows the error form with no status code.
        /// </summary>
        public void InitiateRollBackActivity()
        {
            string loggerName = classname + ".InitiateRollBackActivity";
            logger.Entry(loggerName);
            if (updateType == UpdateType.AUTO_UPDATE)
            {
                RollBackTheUpdate();
            }
            else
            {
                ShowRollBackForm(null);
            }
        }

        /// <summary>
        /// Clears the update flag, then restores normal operation. The auto branch drops the wait
        /// handle, marks the rollback, refreshes status, updates run-session statuses, reconnects
        /// DMS with the same session and sets the command-list queue handle. The manual branch
        /// reconnects, restarts the executer that pre-processing stopped, and moves past any
        /// command in progress.
        /// </summary>
        public void RollBackTheUpdate()
        {
            string loggerName = classname + ".RollBackTheUpdate";
            logger.Entry(loggerName);
            ZALLATRAAutomation zallatraAutomation = ZALLATRAAutomation.GetInstance();
            WebSharpDMSConnector webSharpDMSConnector = WebSharpDMSConnector.GetInstance();
            autoUpdate.updateFlagEnabled = false;
            if (updateType == UpdateType.AUTO_UPDATE)
            {
                autoUpdateEventWaitHandle = null;
                isRolledBackFromAutoUpdate = true;
                RPAUtils.RefreshAgentStatus();
                RunTable.UpdateSessionStatus(RunCommandStatus.yetToStart, RunCommandStatus.notInMemQueue);
                webSharpDMSConnector.ConnectDMSWithSameSession();
                zallatraAutomation.CommandListQueueHandleSet();
            }
            else
            {
                webSharpDMSConnector.ConnectDMSWithSameSession();
                zallatraAutomation.StartCommandQueueExecuter();
                if (zallatraAutomation.commandInProgress != null)
                {
                    if (zallatraAutomation.commandInProgress.operation == "RUN")
                    {
                        // A RUN command is removed with the default overload, while config and
                        // recording commands pass true to the same call.
                        zallatraAutomation.RemoveRPACommandAndInitiateNext(zallatraAutomation.commandInProgress);
                    }
                    else
                    {
                        zallatraAutomation.RemoveRPACommandAndInitiateNext(zallatraAutomation.commandInProgress, true);
                    }
                }
                RPAUtils.RefreshAgentStatus();
            }
        }

        /// <summary>
        /// Shows a modal dialog with only an Update button, since SkipButtonTitle is null. A click
        /// starts DownloadAgent on a new thread, so the click handler returns at once. Closing
        /// without a click clears updateFlagEnabled, so the update is abandoned.
        /// </summary>
        public void ShowMandatoryUpdateHelpTip(string message)
        {
            string loggerName = classname + ".ShowMandatoryUpdateHelpTip";
            logger.Entry(loggerName);

            ZALLATRAAutomation.GetInstance().zallatraInst.Invoke((Action)delegate
            {
                HelpTipForm helpTipForm = new HelpTipForm() { Message = message, OkButtonTitle = "Update", SkipButtonTitle = null, messageAlignment = HorizontalAlignment.Left };
                bool clickedOKButton = false;
                helpTipForm.okButtonHandler += delegate (object sender, EventArgs e)
                {
                    clickedOKButton = true;
                    logger.Info(loggerName, "User clicked update button. Manual update started", false);
                    Thread thread = new Thread(() => DownloadAgent(downloadurl));
                    thread.Start();
                };
                helpTipForm.FormClosed += delegate (object sender, FormClosedEventArgs keyEvent)
                {
                    if (!clickedOKButton)
                    {
                        updateFlagEnabled = false;
                    }
                };
                logger.Info(loggerName, "Waiting for update click from user", false);
                helpTipForm.ShowDialog();
            });

        }

        /// <summary>
        /// statusCode is either "NotFound" or null, and UpdateErrorHandler receives it unchanged.
        /// The form is created inside zallatraInst.Invoke.
        /// </summary>
        private void ShowRollBackForm(string statusCode)
        {
            string loggerName = classname + ".ShowRollBackForm";
            logger.Entry(loggerName);
            ZALLATRAAutomation.GetInstance().zallatraInst.Invoke((Action)delegate
            {
                UpdateErrorHandler updateErrorHandler = new UpdateErrorHandler(statusCode);
                ZTrayApplicationContext.appContext.ShowFormInFront(updateErrorHandler);
            });
        }

        /// <summary>
        /// Filled by Handle from the server response and compared, ignoring case, with the hash of
        /// the downloaded installer in StartUpdater.
        /// </summary>
        public string checkSum;

        /// <summary>
        /// Returns the SHA-256 of the file as 64 uppercase hex characters with the dashes removed.
        /// Any exception, such as a missing file, is logged and returns null, which StartUpdater
        /// treats as a mismatch.
        /// </summary>
        private string GetHashSha256(string filename)
        {
            string logreference = classname + ".GetHashSha256";
            logger.Entry(logreference);
            try
            {
                using (SHA256 sha256 = SHA256.Create())
                {
                    using (FileStream stream = File.OpenRead(filename))
                    {
                        return BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", string.Empty);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Exception(logreference, e);
                return null;
            }
        }

        /// <summary>
        /// Convert an argument into command-line args.
        /// </summary>
        /// <param name="arg">An argument.</param>
        /// <returns>An argument that can be used verbatim on the command-line.</returns>
        private static string QuoteArg(string arg)
        {
            if (arg.IndexOf(' ') < 0 && arg.IndexOf('\"') < 0)
            {
                return arg;
            }
            if (arg.EndsWith("\\"))
            {
                // If the argument ended with a backslash, append another.
                // This ensures that it doesn't accidentally escape the
                // double-quote character.
                arg += "\\";
            }
            return "\"" + arg + "\"";
        }
    }
}
