using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace ZALLATRA
{
    /// <summary>
    /// The command side of the controller: the queue of run sessions and its executer thread, the
    /// apps the runs started, and the config and record flows.
    /// </summary>
    partial class ZALLATRAAutomation
    {
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MINIMIZE = 0xF020;
        private const int SC_RESTORE = 0xF120;

        /// <summary>
        /// Browsers whose window, when it is in front as a flow starts, is the one showing the
        /// server's web UI.
        /// </summary>
        private static readonly string[] browserProcessNames = { "chrome", "msedge", "firefox", "ulaa", "brave", "opera", "iexplore" };

        private IntPtr minimizedBrowserWindow = IntPtr.Zero;
        private bool droppedSessionsHandled;

        /// <summary>
        /// The run ForceStopRunExecution stopped: its thread may leave the queue before the caller
        /// reports its error through SendErrorForTheCommandInProgress.
        /// </summary>
        private ZALLATRACommand forceStoppedCommand;

        #region Uploads

        /// <summary>
        /// POSTs form fields and files (multipart when there are files) to an endpoint of the
        /// server; the call runs on a pool thread, so a caller on the UI thread does not block the
        /// response on its own context.
        /// </summary>
        public ZALLATRAResponse UploadToServer(string endUrl, Dictionary<string, string> formData, List<StreamData> streams)
        {
            string methodName = className + ".UploadToServer";
            logger.Entry(methodName);
            try
            {
                HttpRequestConfig requestConfig = new HttpRequestConfig()
                {
                    endUrl = endUrl,
                    requestType = RequestType.post,
                    formData = formData,
                    streamData = streams
                };
                return Task.Run(() => new HttpClientController(requestConfig).HttpRequestHandler()).Result;
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
                return null;
            }
        }

        /// <summary>
        /// The dms_unique_id of the command in progress, sent with its uploads.
        /// </summary>
        private string DmsUniqueIdOfCommandInProgress()
        {
            return (commandInProgress?.dmsMessage?.msg?.rpaData as IRPAData)?.dms_unique_id;
        }

        /// <summary>
        /// A config answer that carries a file (the AI config's document): the fields and files
        /// go to the upload endpoint as multipart. Without a network the user is told the config
        /// could not be completed.
        /// </summary>
        public void SendHttpConfigData(Dictionary<string, string> parameters, List<StreamData> streams)
        {
            string methodName = className + ".SendHttpConfigData";
            logger.Entry(methodName);
            Dictionary<string, string> formData = new Dictionary<string, string>(parameters);
            string dmsUniqueId = DmsUniqueIdOfCommandInProgress();
            if (dmsUniqueId != null && !formData.ContainsKey(AgentConstants.DMS_UNIQUE_ID_PARAM))
            {
                formData[AgentConstants.DMS_UNIQUE_ID_PARAM] = dmsUniqueId;
            }
            CheckConfigUpload(UploadToServer(AgentConstants.UPLOAD_SETUP_URL, formData, streams));
        }

        /// <summary>
        /// A config answer with its images (the PDF and OCR field marking): the answer as the
        /// "content" field, each image as a file part under its field name.
        /// </summary>
        public void SendBulkConfigData(ConfigData configData, List<UploadFileInfo> files)
        {
            string methodName = className + ".SendBulkConfigData";
            logger.Entry(methodName);
            ConfigResponse response = new ConfigResponse() { opr = Operation.Config, data = configData };
            Dictionary<string, string> formData = new Dictionary<string, string>()
            {
                { "content", RPAUtils.Serialize(response, NullValueHandling.Ignore, DefaultValueHandling.Ignore) }
            };
            if (configData.dms_unique_id != null)
            {
                formData[AgentConstants.DMS_UNIQUE_ID_PARAM] = configData.dms_unique_id;
            }
            List<StreamData> streams = new List<StreamData>();
            foreach (UploadFileInfo file in files ?? new List<UploadFileInfo>())
            {
                streams.Add(new StreamData() { filePath = file.path, param = file.fieldName, fileName = file.name });
            }
            CheckConfigUpload(UploadToServer(AgentConstants.UPLOAD_SETUP_URL, formData, streams));
        }

        /// <summary>
        /// SendJsonDataToServer's way around the DMS send size limit: a named file at or above it
        /// (the config's capture image, in the application data folder) goes to the thumbnail
        /// endpoint with the JSON as "content"; JSON at or above it goes to the upload endpoint.
        /// False when the DMS link should carry the JSON.
        /// </summary>
        private bool UploadIfAboveSendSizeLimit(string json, string fileName, int fileSize)
        {
            string methodName = className + ".UploadIfAboveSendSizeLimit";
            Dictionary<string, string> formData = new Dictionary<string, string>() { { "content", json } };
            string dmsUniqueId = DmsUniqueIdOfCommandInProgress();
            if (dmsUniqueId != null)
            {
                formData[AgentConstants.DMS_UNIQUE_ID_PARAM] = dmsUniqueId;
            }
            if (fileName != null && fileSize >= dmsSendSizeLimit)
            {
                logger.Info(methodName, "Uploading " + fileName);
                List<StreamData> streams = new List<StreamData>()
                {
                    new StreamData() { filePath = Path.Combine(Application.UserAppDataPath, fileName), param = "file", fileName = fileName }
                };
                CheckConfigUpload(UploadToServer(AgentConstants.UPLOAD_THUMBNAIL_URL, formData, streams));
                return true;
            }
            if (json.Length >= dmsSendSizeLimit)
            {
                logger.Info(methodName, "Uploading " + json.Length + " characters");
                CheckConfigUpload(UploadToServer(AgentConstants.UPLOAD_SETUP_URL, formData, null));
                return true;
            }
            return false;
        }

        private void CheckConfigUpload(ZALLATRAResponse response)
        {
            string methodName = className + ".CheckConfigUpload";
            if (response?.status == AgentConstants.SUCCESS)
            {
                return;
            }
            logger.Error(methodName, "Config upload failed: " + (response?.status ?? "no response"));
            if (response?.status == AgentConstants.NO_NETWORK)
            {
                RPAUtils.ShowHelpTip(UITextConstants.CONFIG_FAILED_DUE_TO_NO_INTERNET);
            }
        }

        #endregion

        #region Command queue

        /// <summary>
        /// A message of kind RpaCommand. A RUN goes to the run table only; its command is built
        /// when the executer takes the session into memory (FillSessionsInList), which is where a
        /// task type no class is mapped to is reported with unknownTask.
        /// </summary>
        private void AddRPACommand(DMSMessage message)
        {
            if (message.msg.opr == Operation.Run)
            {
                AddRunSession(message);
                return;
            }
            AddRPACommand(new ZALLATRACommand(message));
        }

        /// <summary>
        /// RUN: stored as a new session (notInMemQueue, batch 1), or as the next batch of a known
        /// session. EXEC_CTRL: stops the named sessions at once. CONFIG, RECORD and a debug
        /// TRIGGER go to the front of the in-memory queue, or are answered agentBusy while
        /// another command is in progress.
        /// </summary>
        private void AddRPACommand(ZALLATRACommand command)
        {
            string methodName = className + ".AddRPACommand";
            logger.Entry(methodName);
            switch (command.operation)
            {
                case Operation.Run:
                    AddRunSession(command.dmsMessage);
                    return;
                case Operation.ExecutionControl:
                    TerminateSessions(command.dmsMessage.msg.rpaData as TerminateExecutionData);
                    return;
            }
            bool busy;
            lock (rpaCommandList)
            {
                busy = commandInProgress != null;
                if (!busy)
                {
                    rpaCommandList.AddFirst(command);
                }
            }
            if (busy)
            {
                logger.Info(methodName, string.Format("{0} rejected: {1} in progress.", command.operation, commandInProgress?.operation));
                SendErrorThroughDMS(command.dmsMessage, ErrorCode.agentBusy);
                return;
            }
            StartCommandQueueExecuter();
        }

        private void AddRunSession(DMSMessage message)
        {
            string methodName = className + ".AddRunSession";
            logger.Entry(methodName);
            RunData runData = message.msg.rpaData as RunData;
            RunTableRowDetails row = new RunTableRowDetails()
            {
                sessionId = runData.session_id,
                runContract = message,
                runStatus = RunCommandStatus.notInMemQueue
            };
            ZALLATRACommand running = null;
            lock (rpaCommandList)
            {
                ZALLATRACommand current = commandInProgress;
                if (current != null && current.operation == Operation.Run && current.baseData.session_id == runData.session_id)
                {
                    running = current;
                    RunTable.UpdateBatchOfExistingSession(row);
                }
                else if (RunTable.GetBatchNoBasedOnSessionID(runData.session_id) > 0)
                {
                    RunTable.UpdateBatchOfExistingSession(row);
                }
                else
                {
                    RunTable.InsertNewSession(row);
                    logger.Info(methodName, string.Format("Session {0} stored.", runData.session_id));
                }
            }
            if (running != null)
            {
                try
                {
                    running.AddNextBatch(message);
                }
                catch (UnKnownTaskRecievedException ex)
                {
                    logger.Exception(methodName, ex);
                    SendErrorThroughDMS(message, ErrorCode.unknownTask, ex.Message);
                    ForceStopRunExecution(true);
                }
                return;
            }
            StartCommandQueueExecuter();
        }

        /// <summary>
        /// EXEC_CTRL: each session named by its trans_id, running or waiting, is ended and
        /// answered executionTerminated.
        /// </summary>
        private void TerminateSessions(TerminateExecutionData terminateData)
        {
            string methodName = className + ".TerminateSessions";
            logger.Entry(methodName);
            List<string> transIds = terminateData?.data?.trans_id;
            if (transIds == null || transIds.Count == 0)
            {
                return;
            }
            logger.Info(methodName, "Terminating " + string.Join(", ", transIds) + " (" + terminateData.data.status + ")");
            ZALLATRACommand running = commandInProgress;
            if (running != null && running.operation == Operation.Run && transIds.Contains(running.baseData.trans_id))
            {
                SendErrorThroughDMS(running.dmsMessage, ErrorCode.executionTerminated);
                running.StopExecution();
                RunTable.DeleteSessionBasedonSessionId(running.baseData.session_id);
            }
            lock (rpaCommandList)
            {
                LinkedListNode<ZALLATRACommand> node = rpaCommandList.First;
                while (node != null)
                {
                    LinkedListNode<ZALLATRACommand> next = node.Next;
                    ZALLATRACommand queued = node.Value;
                    if (queued != commandInProgress && queued.operation == Operation.Run && transIds.Contains(queued.baseData.trans_id))
                    {
                        rpaCommandList.Remove(node);
                        RunTable.DeleteSessionBasedonSessionId(queued.baseData.session_id);
                        SendErrorThroughDMS(queued.dmsMessage, ErrorCode.executionTerminated);
                    }
                    node = next;
                }
                foreach (RunTableRowDetails row in RunTable.GetAllSessionsBasedOnQuery(RunCommandStatus.notInMemQueue))
                {
                    if (row.runContract?.msg?.rpaData is RunData runData && transIds.Contains(runData.trans_id))
                    {
                        RunTable.DeleteSessionBasedonSessionId(row.sessionId);
                        SendErrorThroughDMS(row.runContract, ErrorCode.executionTerminated);
                    }
                }
            }
            commandListQueueHandle.Set();
        }

        public bool IsRpaCommandListEmpty()
        {
            lock (rpaCommandList)
            {
                return rpaCommandList.Count == 0;
            }
        }

        public void RemoveUnprocessedCommandsFromInMemQueue()
        {
            string methodName = className + ".RemoveUnprocessedCommandsFromInMemQueue";
            logger.Entry(methodName);
            lock (rpaCommandList)
            {
                LinkedListNode<ZALLATRACommand> node = rpaCommandList.First;
                while (node != null)
                {
                    LinkedListNode<ZALLATRACommand> next = node.Next;
                    if (node.Value != commandInProgress)
                    {
                        rpaCommandList.Remove(node);
                    }
                    node = next;
                }
            }
        }

        public void CommandListQueueHandleSet()
        {
            commandListQueueHandle.Set();
        }

        /// <summary>
        /// Starts the executer thread unless it runs, and wakes it. Called on each connection
        /// message (start-up, after registration, reconnects), for each command received, and
        /// after a rolled-back manual update. The first start of this process drops the sessions
        /// an earlier process left behind (see DropSessionsOfEarlierLaunch).
        /// </summary>
        public void StartCommandQueueExecuter()
        {
            string methodName = className + ".StartCommandQueueExecuter";
            logger.Entry(methodName);
            lock (commandListQueueHandle)
            {
                stopExecution = false;
                if (!droppedSessionsHandled)
                {
                    droppedSessionsHandled = true;
                    DropSessionsOfEarlierLaunch();
                }
                if (commandQueueExecuter == null || !commandQueueExecuter.IsAlive)
                {
                    commandQueueExecuter = new Thread(ExecuteCommandQueue) { IsBackground = true, Name = "CommandQueueExecuter" };
                    commandQueueExecuter.SetApartmentState(ApartmentState.STA);
                    commandQueueExecuter.Start();
                }
            }
            commandListQueueHandle.Set();
        }

        /// <summary>
        /// At start-up ZALLATRA_Load requeued the sessions that were waiting (notInMemQueue) after
        /// an update or with runInNxtLaunch, and marked them toDelete otherwise; any other row was
        /// in progress when the earlier process ended. Every such row is answered agentExited and
        /// removed.
        /// </summary>
        private void DropSessionsOfEarlierLaunch()
        {
            string methodName = className + ".DropSessionsOfEarlierLaunch";
            logger.Entry(methodName);
            try
            {
                foreach (RunTableRowDetails row in RunTable.GetAllSessionsOtherThanTheStatus(RunCommandStatus.notInMemQueue))
                {
                    logger.Info(methodName, string.Format("Session {0} (status {1}) dropped.", row.sessionId, row.runStatus));
                    SendErrorThroughDMS(row.runContract, ErrorCode.agentExited);
                    RunTable.DeleteSessionBasedonSessionId(row.sessionId);
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        /// <summary>
        /// The executer: takes the next command when none is in progress (CONFIG, RECORD and
        /// debug TRIGGER first; runs only while execution is not paused, topped up from the run
        /// table), runs it, and waits to be woken.
        /// </summary>
        private void ExecuteCommandQueue()
        {
            string methodName = className + ".ExecuteCommandQueue";
            logger.Entry(methodName);
            while (!stopExecution)
            {
                ZALLATRACommand command = null;
                try
                {
                    command = TakeNextCommand();
                    if (command == null)
                    {
                        commandListQueueHandle.WaitOne();
                        continue;
                    }
                    logger.Info(methodName, "Executing " + command.operation);
                    command.Execute();
                }
                catch (Exception ex)
                {
                    logger.Exception(methodName, ex);
                    if (command != null)
                    {
                        command.CompleteCommand(ErrorCode.unknownError, ex.Message);
                    }
                }
            }
            logger.Info(methodName, "Executer stopped.");
        }

        private ZALLATRACommand TakeNextCommand()
        {
            lock (rpaCommandList)
            {
                if (commandInProgress != null || stopExecution)
                {
                    return null;
                }
                bool executing = commandExeStatus == CommandExeStatus.execute;
                if (executing && rpaCommandList.Count < AgentConstants.RUNNING_QUEUE_SIZE && DBConnector.GetInstance().sqLiteConnection != null)
                {
                    RunTable.FillSessionsInList(RunCommandStatus.notInMemQueue, rpaCommandList);
                }
                ZALLATRACommand next = rpaCommandList.FirstOrDefault(command => command.operation != Operation.Run)
                    ?? (executing ? rpaCommandList.FirstOrDefault() : null);
                if (next != null)
                {
                    forceStoppedCommand = null;
                }
                commandInProgress = next;
                return next;
            }
        }

        public void StopExecutionThread()
        {
            string methodName = className + ".StopExecutionThread";
            logger.Entry(methodName);
            stopExecution = true;
            commandListQueueHandle.Set();
        }

        /// <summary>
        /// Takes the command out of the queue; when it was the one in progress, the next may
        /// start. An automatic update waiting for the queue to drain is told.
        /// </summary>
        public void RemoveRPACommandAndInitiateNext(ZALLATRACommand command, bool initiateNext = true)
        {
            string methodName = className + ".RemoveRPACommandAndInitiateNext";
            logger.Entry(methodName);
            lock (rpaCommandList)
            {
                rpaCommandList.Remove(command);
                if (commandInProgress == command)
                {
                    commandInProgress = null;
                }
            }
            AgentUpdater.GetInstance().autoUpdateEventWaitHandle?.Set();
            if (initiateNext)
            {
                commandListQueueHandle.Set();
            }
        }

        /// <summary>
        /// Stops the run in progress at its next task, cutting its waits short. With sendError
        /// the caller reports the session's error now, so its row goes; without (no network) the
        /// row stays and the next start reports it.
        /// </summary>
        public void ForceStopRunExecution(bool sendError = false)
        {
            string methodName = className + ".ForceStopRunExecution";
            logger.Entry(methodName);
            ZALLATRACommand command = commandInProgress;
            if (command != null && command.operation == Operation.Run)
            {
                forceStoppedCommand = command;
                command.StopExecution();
                if (sendError)
                {
                    RunTable.DeleteSessionBasedonSessionId(command.baseData.session_id);
                }
            }
        }

        public void SendErrorForTheCommandInProgress(ErrorCode errorCode)
        {
            string methodName = className + ".SendErrorForTheCommandInProgress";
            logger.Entry(methodName);
            ZALLATRACommand command = commandInProgress ?? forceStoppedCommand;
            forceStoppedCommand = null;
            if (command != null)
            {
                SendErrorThroughDMS(command.dmsMessage, errorCode);
            }
        }

        public void SendErrorForPendingSessions(ErrorCode errorCode)
        {
            string methodName = className + ".SendErrorForPendingSessions";
            logger.Entry(methodName);
            try
            {
                foreach (RunTableRowDetails row in RunTable.GetAllSessions())
                {
                    SendErrorThroughDMS(row.runContract, errorCode);
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        public void CleanTracesOfQueueCommands()
        {
            string methodName = className + ".CleanTracesOfQueueCommands";
            logger.Entry(methodName);
            lock (rpaCommandList)
            {
                foreach (ZALLATRACommand command in rpaCommandList)
                {
                    command.driverInfo?.QuitAllRunningDrivers();
                }
            }
        }

        #endregion

        #region Pause and resume

        /// <summary>
        /// Win+Alt+P or the tray's Pause item: after the user confirms, the run in progress stops
        /// before its next task and no further run starts until Resume.
        /// </summary>
        public void ExecutePauseAction()
        {
            string methodName = className + ".ExecutePauseAction";
            logger.Entry(methodName);
            if (commandExeStatus == CommandExeStatus.pause)
            {
                return;
            }
            string flowName = RunningFlowName();
            ConfirmInUIThread(flowName == null ? UITextConstants.EXECUTION_PAUSE_CONFIRMATION : string.Format(UITextConstants.EXECUTION_PAUSE_CONFIRMATION_DURING_EXECUTION, flowName),
                UITextConstants.PAUSE, PauseExecution);
        }

        /// <summary>
        /// Win+Alt+R or the tray's Resume item: after the user confirms, the paused run goes on
        /// and queued runs start again.
        /// </summary>
        public void ExecuteResumeAction()
        {
            string methodName = className + ".ExecuteResumeAction";
            logger.Entry(methodName);
            if (commandExeStatus == CommandExeStatus.execute)
            {
                return;
            }
            string flowName = RunningFlowName();
            ConfirmInUIThread(flowName == null ? UITextConstants.EXECUTION_RESUME_CONFIRMATION : string.Format(UITextConstants.EXECUTION_RESUME_CONFIRMATION_DURING_EXECUTION, flowName),
                UITextConstants.RESUME, ResumeExecution);
        }

        private string RunningFlowName()
        {
            ZALLATRACommand command = commandInProgress;
            return command != null && command.operation == Operation.Run ? command.baseData.fl_name : null;
        }

        private void ConfirmInUIThread(string richTextMessage, string confirmText, Action confirmAction)
        {
            CustomHelpTipConfig config = new CustomHelpTipConfig()
            {
                richTextMessage = richTextMessage,
                leftButtonText = "Cancel",
                rightButtonText = confirmText,
                rightButtonAction = confirmAction
            };
            Action show = () => new CustomHelpTip(config).Show();
            ZALLATRAForm form = zallatraInst;
            if (form != null && form.InvokeRequired)
            {
                form.BeginInvoke(show);
            }
            else
            {
                show();
            }
        }

        private void PauseExecution()
        {
            string methodName = className + ".PauseExecution";
            logger.Entry(methodName);
            commandExeStatus = CommandExeStatus.pause;
            UpdateCommandExeStatusInDB();
            StartListeningResumeAction();
            showExecutionPauseStatus = true;
            ZALLATRACommand command = commandInProgress;
            List<ZALLATRACommand> runs = new List<ZALLATRACommand>();
            if (command != null && command.operation == Operation.Run)
            {
                command.PauseRun();
                runs.Add(command);
            }
            NotifyPauseResume(UITextConstants.PAUSE.ToLower(), runs);
            ShowPauseResumeStatus();
        }

        private void ResumeExecution()
        {
            string methodName = className + ".ResumeExecution";
            logger.Entry(methodName);
            commandExeStatus = CommandExeStatus.execute;
            UpdateCommandExeStatusInDB();
            StartListeningPauseAction();
            showExecutionPauseStatus = false;
            ZALLATRACommand command = commandInProgress;
            List<ZALLATRACommand> runs = new List<ZALLATRACommand>();
            if (command != null && command.operation == Operation.Run)
            {
                command.ResumeRun();
                runs.Add(command);
            }
            NotifyPauseResume(UITextConstants.RESUME.ToLower(), runs);
            ShowPauseResumeStatus();
            commandListQueueHandle.Set();
        }

        /// <summary>
        /// The notice to the server, {"opr":"EXEC_CTRL","data":{"status":"pause"|"resume",
        /// "trans_id":[..],"wflow_name":[..]}} with the run it held or released. Without a link
        /// it is kept in general_map (pendingPauseResumeData), replacing an earlier one, and sent
        /// on the next connection, also after a restart.
        /// </summary>
        private void NotifyPauseResume(string status, List<ZALLATRACommand> runs)
        {
            string methodName = className + ".NotifyPauseResume";
            logger.Entry(methodName);
            NotifyPauseResumeToServer notice = new NotifyPauseResumeToServer()
            {
                opr = Operation.ExecutionControl,
                data = new PauseResumeData()
                {
                    status = status,
                    trans_id = runs.Select(run => run.baseData.trans_id).ToList(),
                    wflow_name = runs.Select(run => run.baseData.fl_name).ToList()
                }
            };
            string json = RPAUtils.Serialize(notice);
            try
            {
                GeneralMap.DeleteKey(AgentConstants.PENDING_PAUSE_RESUME_DATA);
                if (WebSharpDMSConnector.GetInstance().IsConnected())
                {
                    SendJsonDataToServer(json);
                }
                else
                {
                    logger.Info(methodName, "Not connected; the notice is kept for the next connection.");
                    GeneralMap.InsertKey(AgentConstants.PENDING_PAUSE_RESUME_DATA, json);
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        /// <summary>
        /// Sends the pause or resume notice kept while the link was down (connection message).
        /// </summary>
        public void SendPendingPauseResumeData()
        {
            string methodName = className + ".SendPendingPauseResumeData";
            logger.Entry(methodName);
            try
            {
                string json = GeneralMap.GetKeyWithOutDecrypt(AgentConstants.PENDING_PAUSE_RESUME_DATA);
                if (json != null)
                {
                    SendJsonDataToServer(json);
                    GeneralMap.DeleteKey(AgentConstants.PENDING_PAUSE_RESUME_DATA);
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        /// <summary>
        /// The tray's Pause/Resume item and the status window with its paused banner.
        /// </summary>
        private void ShowPauseResumeStatus()
        {
            string methodName = className + ".ShowPauseResumeStatus";
            logger.Entry(methodName);
            ZALLATRAForm form = zallatraInst;
            if (form == null)
            {
                return;
            }
            Action show = () =>
            {
                ZTrayApplicationContext.appContext?.RedefineMenus();
                if (form.Visible)
                {
                    form.StatusChangedInMainThread(StatusManager.manager.Status);
                }
                else
                {
                    form.Show();
                }
                logger.Info(methodName, showExecutionPauseStatus ? UITextConstants.PAUSE_STATUS : "Executions resumed");
            };
            if (form.InvokeRequired)
            {
                form.BeginInvoke(show);
            }
            else
            {
                show();
            }
        }

        #endregion

        #region Running apps

        public void AddAppInRunningAppDict(AppDetails appDetails, Process process)
        {
            lock (runningAppDict)
            {
                runningAppDict[appDetails.appIdOrAppPath] = new AppInfo() { process = process, args = appDetails.args };
            }
        }

        public bool GetProcessInfoFromRunningAppDict(AppDetails appDetails, out AppInfo appInfo)
        {
            lock (runningAppDict)
            {
                appInfo = null;
                return appDetails.appIdOrAppPath != null && runningAppDict.TryGetValue(appDetails.appIdOrAppPath, out appInfo);
            }
        }

        public void GetProcessIdFromRunningAppDict(string appIdOrAppPath, out int processId)
        {
            processId = -1;
            if (GetProcessInfoFromRunningAppDict(new AppDetails() { appIdOrAppPath = appIdOrAppPath }, out AppInfo appInfo) && !appInfo.process.HasExited)
            {
                processId = appInfo.process.Id;
            }
        }

        public Process GetProcessFromRunningAppDictUsingAppName(string appName, out string key)
        {
            lock (runningAppDict)
            {
                foreach (KeyValuePair<string, AppInfo> entry in runningAppDict)
                {
                    if (!entry.Value.process.HasExited && Path.GetFileNameWithoutExtension(entry.Key).Equals(appName, StringComparison.OrdinalIgnoreCase))
                    {
                        key = entry.Key;
                        return entry.Value.process;
                    }
                }
            }
            key = null;
            return null;
        }

        #endregion

        #region Config, record and highlight

        /// <summary>
        /// Ends a config: its timer and highlight stop, the command completes (an error code other
        /// than none goes to the server), then the task closes what it opened. Callers hold
        /// lockConfigTimer.
        /// </summary>
        public void AbortConfigOperation(ZALLATRACommand command, ErrorCode errorCode = ErrorCode.none, string message = null)
        {
            string methodName = className + ".AbortConfigOperation";
            logger.Entry(methodName);
            if (command == null || command.operation != Operation.Config)
            {
                return;
            }
            configTimer?.Stop();
            if (isHighlightStarted)
            {
                StopHighlight();
            }
            ZALLATRAForm form = zallatraInst;
            if (form != null && form.IsHandleCreated)
            {
                form.BeginInvoke(form.closeHelptipWhenConfigAborted);
            }
            command.CompleteCommand(errorCode, message);
            command.AbortConfig();
        }

        /// <summary>
        /// Ends a record: a recording under way is cancelled (sendError passes on to
        /// CancelRecording); a recorder not yet started only closes.
        /// </summary>
        public void AbortRecordingOperation(ZALLATRACommand command, bool sendError)
        {
            string methodName = className + ".AbortRecordingOperation";
            logger.Entry(methodName);
            if (command == null || command.operation != Operation.Record)
            {
                return;
            }
            if (isHighlightStarted)
            {
                CancelRecording(sendError);
            }
            else if (recorderView != null)
            {
                recorderView.controller.recordingTimer.Stop();
                if (!recorderView.IsDisposed)
                {
                    recorderView.CloseForm();
                }
            }
            recorderView = null;
            recLayoutShown = false;
            RestoreBrowserClient();
            command.CompleteCommand(ErrorCode.none);
        }

        /// <summary>
        /// A config or record that failed to start its highlight: the error goes to the server.
        /// </summary>
        public void AbortConfigOrRecord(ZALLATRACommand command, ErrorCode errorCode)
        {
            string methodName = className + ".AbortConfigOrRecord";
            logger.Entry(methodName);
            if (command == null)
            {
                return;
            }
            if (command.operation == Operation.Config)
            {
                lock (lockConfigTimer)
                {
                    AbortConfigOperation(command, errorCode, ErrorConstants.GetErrorMsg(errorCode));
                }
            }
            else if (command.operation == Operation.Record)
            {
                SendErrorThroughDMS(command.dmsMessage, errorCode);
                AbortRecordingOperation(command, true);
            }
        }

        /// <summary>
        /// Closes a config instance's workbook unsaved, quits its Excel and forgets it.
        /// </summary>
        public void CloseConfigHolder(ExcelHolder holder)
        {
            string methodName = className + ".CloseConfigHolder";
            logger.Entry(methodName);
            if (holder == null)
            {
                return;
            }
            try
            {
                holder.workbook?.Close(false);
                holder.application?.Quit();
            }
            catch (Exception e)
            {
                logger.Error(methodName, e);
            }
            foreach (string key in configExcelInstances.Where(pair => pair.Value == holder).Select(pair => pair.Key).ToList())
            {
                configExcelInstances.Remove(key);
            }
        }

        /// <summary>
        /// A config instance idle for five minutes is released (on the idle timer's thread).
        /// </summary>
        public void ExcelInstanceIdleNotification(ExcelHolder holder)
        {
            string methodName = className + ".ExcelInstanceIdleNotification";
            logger.Entry(methodName);
            try
            {
                CloseConfigHolder(holder);
            }
            catch (Exception e)
            {
                logger.Error(methodName, e);
            }
        }

        /// <summary>
        /// The element in any top-level window of the root's app (an app with more than one main
        /// window), searched until waitForEl milliseconds after startTick; an unavailable element
        /// when none holds it.
        /// </summary>
        public ZALLATRAAutomationBase GetElementFromMultiRootWindow(ZALLATRAAutomationBase root, UIElementDetails elementDetails, uint waitForEl, uint startTick)
        {
            string methodName = className + ".GetElementFromMultiRootWindow";
            logger.Entry(methodName);
            ZALLATRAAutomationBase element = new ZRPAUIA3Automation();
            if (root == null || !root.IsElementAvailable())
            {
                return element;
            }
            int pid = root.GetPId();
            ZALLATRAAutomationBase desktop = root.GetRootElement();
            while (ExtensionClass.IsTimeDiffNotGreaterThan(startTick, waitForEl))
            {
                desktop.GetAllElements(ZALLATRA_TreeScope.Children, new UIElementDetails(), ZALLATRA_And_Condition.TRUE);
                for (int i = 0; i < desktop.GetElementArrayLength(); i++)
                {
                    ZALLATRAAutomationBase window = desktop.GetElementFromArrayByIndex(i);
                    if (window.GetPId() != pid)
                    {
                        continue;
                    }
                    element.GetElement(window, elementDetails, ZALLATRA_And_Condition.ID_TYPE_NAME, 0);
                    if (element.IsElementAvailable())
                    {
                        return element;
                    }
                }
                Thread.Sleep(200);
            }
            return element;
        }

        /// <summary>
        /// The keys of an element capture: Alt+C cancels it (as the help tip says), Alt+P pauses
        /// and resumes the highlight under the pointer (a choice: no key for it is named).
        /// </summary>
        private static KeyStroke CancelHighlightKey { get { return new KeyStroke() { KeyCode = KeyCode.C, AltPressed = true }; } }
        private static KeyStroke PauseResumeHighlightKey { get { return new KeyStroke() { KeyCode = KeyCode.P, AltPressed = true }; } }

        public void StartListeningHighlightPauseResumeAction()
        {
            string methodName = className + ".StartListeningHighlightPauseResumeAction";
            logger.Entry(methodName);
            KeyStrokeListener.Listener.ListenToKeyStroke(CancelHighlightKey, CancelHighlightByUser, true);
            KeyStrokeListener.Listener.ListenToKeyStroke(PauseResumeHighlightKey, PauseResumeHighlight, true);
        }

        public void StopListeningHighlightPauseResumeAction()
        {
            string methodName = className + ".StopListeningHighlightPauseResumeAction";
            logger.Entry(methodName);
            KeyStrokeListener.Listener.RemoveListenKeyStroke(CancelHighlightKey, CancelHighlightByUser);
            KeyStrokeListener.Listener.RemoveListenKeyStroke(PauseResumeHighlightKey, PauseResumeHighlight);
        }

        private void CancelHighlightByUser()
        {
            string methodName = className + ".CancelHighlightByUser";
            logger.Entry(methodName);
            ZALLATRACommand command = commandInProgress;
            // The abort stops the tracker and waits for it, so it leaves the keyboard hook's thread.
            ThreadPool.QueueUserWorkItem(state => AbortConfigOrRecord(command, ErrorCode.userCancelledOperation));
        }

        private void PauseResumeHighlight()
        {
            string methodName = className + ".PauseResumeHighlight";
            logger.Entry(methodName);
            if (mouseTracker == null)
            {
                return;
            }
            mouseTracker.pauOrResGetEleFromPt = !mouseTracker.pauOrResGetEleFromPt;
            if (mouseTracker.pauOrResGetEleFromPt && highlighter != null)
            {
                highlighter.Visible = false;
            }
        }

        /// <summary>
        /// The element under the pointer becomes the command's last element, keeps its rectangle
        /// (the recorded step's image) and gets the highlight frame around highlightRect.
        /// </summary>
        public void UpdateHighlightAndLastWinAutomation(ZALLATRAAutomationBase automationBase)
        {
            string methodName = className + ".UpdateHighlightAndLastWinAutomation";
            ZALLATRACommand command = commandInProgress;
            if (command != null)
            {
                command.lastAutEle = automationBase;
            }
            automationBase.StoreBoundingRectangle();
            Form frame = highlighter;
            System.Windows.Rect rect = highlightRect;
            if (frame != null && frame.IsHandleCreated && !frame.IsDisposed)
            {
                frame.BeginInvoke(new Action(() =>
                {
                    frame.Bounds = new System.Drawing.Rectangle((int)rect.X - HighlighterForm.BORDER, (int)rect.Y - HighlighterForm.BORDER,
                        (int)rect.Width + 2 * HighlighterForm.BORDER, (int)rect.Height + 2 * HighlighterForm.BORDER);
                    frame.Invalidate();
                }));
            }
        }

        /// <summary>
        /// The recorder's Start: every shortcut key becomes a hotKeys step, and the hook, the
        /// highlight and the tracker start as for an element capture (each click becomes a step).
        /// </summary>
        public void StartRecording()
        {
            string methodName = className + ".StartRecording";
            logger.Entry(methodName);
            if (mouseTracker == null)
            {
                mouseTracker = new MouseTracker();
            }
            KeyStrokeListener.Listener.ListenToKeyStroke(KeyStrokeListener.Listener.anyShortCut, RecordShortCut, false);
            ZALLATRAForm form = zallatraInst;
            if (form.InvokeRequired)
            {
                form.Invoke(form.callInUIThreadDelegate);
            }
            else
            {
                form.CallInUIThreadMethod();
            }
        }

        /// <summary>
        /// The recorder's Stop (or its timeout after steps were recorded): the steps, in their
        /// order, and their images go to the upload endpoint as multipart ("content" holds
        /// {"opr":"RECORD","data":{dms_unique_id, user_workflow_id, rpa_record_id, is_completed,
        /// tasks:[steps]}}, each image a file part under its file_param). A failed upload tells the
        /// user why and ends the record with recordBatchInternalServerError.
        /// </summary>
        public void StopRecording()
        {
            string methodName = className + ".StopRecording";
            logger.Entry(methodName);
            ZALLATRACommand command = commandInProgress;
            StopHighlight();
            if (command == null || command.operation != Operation.Record)
            {
                return;
            }
            RecordData recordData = command.recordData;
            List<RecordTaskData> steps = command.tasks.Select(task => task.recordTaskData).Where(step => step != null).OrderBy(step => step.order).ToList();
            string batchFolder = Path.Combine(Application.UserAppDataPath, command.batchFolderName ?? string.Empty);
            Dictionary<string, object> data = new Dictionary<string, object>()
            {
                { "dms_unique_id", recordData.dms_unique_id },
                { "user_workflow_id", recordData.user_workflow_id },
                { "rpa_record_id", recordData.rpa_record_id },
                { "is_completed", true },
                { "tasks", steps }
            };
            Dictionary<string, string> formData = new Dictionary<string, string>()
            {
                { "content", RPAUtils.Serialize(new Dictionary<string, object>() { { "opr", Operation.Record }, { AgentConstants.DATA, data } }, NullValueHandling.Ignore, DefaultValueHandling.Ignore) }
            };
            if (recordData.dms_unique_id != null)
            {
                formData[AgentConstants.DMS_UNIQUE_ID_PARAM] = recordData.dms_unique_id;
            }
            List<StreamData> streams = steps.Where(step => step.file_param != null && File.Exists(Path.Combine(batchFolder, step.file_param)))
                .Select(step => new StreamData() { filePath = Path.Combine(batchFolder, step.file_param), param = step.file_param, fileName = step.file_param }).ToList();
            ZALLATRAResponse response = UploadToServer(AgentConstants.UPLOAD_SETUP_URL, formData, streams);
            DeleteRecordImages(batchFolder);
            if (response?.status == AgentConstants.SUCCESS)
            {
                command.CompleteCommand(ErrorCode.none);
                return;
            }
            logger.Error(methodName, "Record upload failed: " + (response?.status ?? "no response"));
            RPAUtils.ShowHelpTip(response?.status == AgentConstants.NO_NETWORK ? UITextConstants.RECORD_STOPPED_DUE_TO_NO_INTERNET : UITextConstants.RECORD_STOPPED_DUE_TO_SERVER_ERROR);
            command.CompleteCommand(ErrorCode.recordBatchInternalServerError, ErrorConstants.GetErrorMsg(ErrorCode.recordBatchInternalServerError));
        }

        /// <summary>
        /// Drops the recording: the highlight stops, the steps' images go, the recorder closes and
        /// the command ends without a further error (each caller sends its own, so sendError only
        /// says that one was sent).
        /// </summary>
        public void CancelRecording(bool sendError)
        {
            string methodName = className + ".CancelRecording";
            logger.Entry(methodName);
            logger.Info(methodName, "Error sent by the caller: " + sendError);
            ZALLATRACommand command = commandInProgress;
            StopHighlight();
            if (command == null || command.operation != Operation.Record)
            {
                return;
            }
            DeleteRecordImages(Path.Combine(Application.UserAppDataPath, command.batchFolderName ?? string.Empty));
            RecordingViewForm view = recorderView;
            recorderView = null;
            recLayoutShown = false;
            try
            {
                if (view != null && view.IsHandleCreated && !view.IsDisposed)
                {
                    view.controller.recordingTimer.Stop();
                    view.BeginInvoke(new Action(() =>
                    {
                        if (!view.IsDisposed && view.Visible)
                        {
                            view.CloseForm();
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            command.CompleteCommand(ErrorCode.none);
        }

        private void DeleteRecordImages(string batchFolder)
        {
            string methodName = className + ".DeleteRecordImages";
            try
            {
                if (Directory.Exists(batchFolder))
                {
                    Directory.Delete(batchFolder, true);
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        /// <summary>
        /// Ends the highlight of a config or record: the tracker and the mouse hook stop on their
        /// own thread (the tracker's loop may be waiting on this one), the config and record keys
        /// are no longer listened to, and the frame hides.
        /// </summary>
        public void StopHighlight()
        {
            string methodName = className + ".StopHighlight";
            logger.Entry(methodName);
            isHighlightStarted = false;
            MouseTracker tracker = mouseTracker;
            Thread stopThread = new Thread(() =>
            {
                try
                {
                    tracker?.StopTracker();
                    ZALLATRANativeDLL.CallUnHook();
                }
                catch (Exception ex)
                {
                    logger.Exception(methodName, ex);
                }
            });
            stopThread.Start();
            StopListeningHighlightPauseResumeAction();
            KeyStrokeListener.Listener.RemoveListenKeyStroke(KeyStrokeListener.Listener.anyShortCut, RecordShortCut);
            if (highlighter != null && !highlighter.IsDisposed)
            {
                highlighter.Visible = false;
            }
        }

        /// <summary>
        /// The native mouse hook's callback (ZALLATRANativeDLL.callbackDelegate). The hook DLL's
        /// event codes are not in the tree: they are taken as the WM_ mouse messages, and Ctrl and
        /// Shift are read here. A move feeds the tracker; during a config Ctrl+Click or Shift+Click
        /// captures the highlighted element (the Ctrl click is kept from the app); during a record
        /// each click becomes a step. Non-zero keeps the click from the app.
        /// </summary>
        public int MouseHookCallback(int type, int x, int y)
        {
            string methodName = className + ".MouseHookCallback";
            try
            {
                ZALLATRACommand command = commandInProgress;
                if (command == null || !isHighlightStarted)
                {
                    return 0;
                }
                if (type == WM_MOUSEMOVE)
                {
                    mouseTracker?.AddMousePoint(x, y);
                    return 0;
                }
                if (type != WM_LBUTTONDOWN)
                {
                    return 0;
                }
                Keys modifiers = Control.ModifierKeys;
                System.Drawing.Point point = new System.Drawing.Point(x, y);
                if (command.operation == Operation.Config && (modifiers & (Keys.Control | Keys.Shift)) != 0)
                {
                    ThreadPool.QueueUserWorkItem(state => ConfigureElementAt(command, point));
                    return (modifiers & Keys.Control) != 0 ? 1 : 0;
                }
                if (command.operation == Operation.Record && (recorderView == null || !recorderView.Bounds.Contains(point)))
                {
                    ThreadPool.QueueUserWorkItem(state => RecordStepAt(command, point));
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            return 0;
        }

        private const int WM_MOUSEMOVE = 0x0200;
        private const int WM_LBUTTONDOWN = 0x0201;

        private void ConfigureElementAt(ZALLATRACommand command, System.Drawing.Point point)
        {
            string methodName = className + ".ConfigureElementAt";
            logger.Entry(methodName);
            try
            {
                lock (mouseMoveLock)
                {
                    ZALLATRATask task = command.tasks.FirstOrDefault();
                    object confOut = null;
                    if (task != null && commandInProgress == command && isHighlightStarted && !task.Config(ref confOut, point))
                    {
                        logger.Info(methodName, "The element at the click is not taken by this config.");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        /// <summary>
        /// A recorded click on an app of the app list: the step for the control under the pointer
        /// (check box, radio button, list or combo item, edit, file dialog, else a click),
        /// numbered in the recording's order with its image as file_param.
        /// </summary>
        private void RecordStepAt(ZALLATRACommand command, System.Drawing.Point point)
        {
            string methodName = className + ".RecordStepAt";
            logger.Entry(methodName);
            try
            {
                lock (mouseMoveLock)
                {
                    // Only clicks on the apps of the record's app list become steps.
                    ZALLATRAAutomationBase element = command.lastAutEle;
                    if (element == null || !element.IsElementAvailable() || commandInProgress != command ||
                        command.recordData?.app_list?.Any(app => app.appIdOrAppPath == command.appIdOrAppPath) != true)
                    {
                        return;
                    }
                    string type = RecordStepTypeFor(command, element);
                    ZALLATRATask task = command.CreateClassInstance(command.recordData, type, command.dmsMessage);
                    object recOut = null;
                    if (task != null && task.Record(ref recOut, point))
                    {
                        AddRecordedStep(command, task, type);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        private static void AddRecordedStep(ZALLATRACommand command, ZALLATRATask task, string type)
        {
            task.recordTaskData.order = command.order++;
            task.recordTaskData.type = type;
            task.recordTaskData.file_param = task.strFile;
            command.tasks.Add(task);
            ZALLATRAAutomation.GetInstance().recorderView?.controller.ResetRecordingTimer();
        }

        private static string RecordStepTypeFor(ZALLATRACommand command, ZALLATRAAutomationBase element)
        {
            if (command.lastRootCtrlWin != null && command.lastRootCtrlWin.IsOpenFileDialog())
            {
                return "openFile";
            }
            if (command.lastRootCtrlWin != null && command.lastRootCtrlWin.IsSaveFileDialog())
            {
                return "saveFile";
            }
            int controlType;
            int.TryParse(element.elementDetails?.program_name, out controlType);
            if (controlType == System.Windows.Automation.ControlType.Text.Id && command.lastParentAutEle?.elementDetails != null)
            {
                int.TryParse(command.lastParentAutEle.elementDetails.program_name, out controlType);
            }
            if (controlType == System.Windows.Automation.ControlType.CheckBox.Id)
            {
                return "setCheckbox";
            }
            if (controlType == System.Windows.Automation.ControlType.RadioButton.Id)
            {
                return "selectRadioButton";
            }
            if (controlType == System.Windows.Automation.ControlType.Edit.Id || controlType == System.Windows.Automation.ControlType.Document.Id)
            {
                return "setText";
            }
            if (element.IsEligibleForSelectItem())
            {
                return "selectItem";
            }
            return "onClick";
        }

        /// <summary>
        /// The anyShortCut listener while recording: a key with a modifier becomes a hotKeys step
        /// for the app in front.
        /// </summary>
        private void RecordShortCut()
        {
            string methodName = className + ".RecordShortCut";
            logger.Entry(methodName);
            PressedKey pressedKey = KeyStrokeListener.Listener.LastPressedKey;
            ZALLATRACommand command = commandInProgress;
            if (pressedKey == null || command == null || command.operation != Operation.Record || !isHighlightStarted)
            {
                return;
            }
            KeyStroke keyStroke = KeyStroke.From(pressedKey);
            if (!keyStroke.IsShortCutKey())
            {
                return;
            }
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    lock (mouseMoveLock)
                    {
                        ZALLATRATask task = command.CreateClassInstance(command.recordData, "hotKeys", command.dmsMessage);
                        object recOut = null;
                        if (task != null && task.Record(ref recOut, keyStroke))
                        {
                            AddRecordedStep(command, task, "hotKeys");
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Exception(methodName, ex);
                }
            });
        }

        public void StopHighlightAndRestoreBrowserClient()
        {
            string methodName = className + ".StopHighlightAndRestoreBrowserClient";
            logger.Entry(methodName);
            if (isHighlightStarted)
            {
                StopHighlight();
            }
            RestoreBrowserClient();
        }

        /// <summary>
        /// Minimises the browser in front (the one showing the server's web UI) while a flow
        /// works on the desktop; user32 calls, which only log where they are missing.
        /// </summary>
        public void MinimizeActiveBrowser()
        {
            string methodName = className + ".MinimizeActiveBrowser";
            logger.Entry(methodName);
            try
            {
                string appPath;
                RPAUtils.GetAppIdOrAppPathOfForgroundApp(out appPath);
                string processName = Path.GetFileNameWithoutExtension(appPath ?? string.Empty).ToLower();
                if (!browserProcessNames.Contains(processName))
                {
                    return;
                }
                IntPtr window = NativeUtils.GetForegroundWindow();
                NativeUtils.SendMessage(window, WM_SYSCOMMAND, SC_MINIMIZE, IntPtr.Zero);
                minimizedBrowserWindow = window;
                logger.Info(methodName, processName + " minimised.");
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        /// <summary>
        /// Restores and brings back the browser MinimizeActiveBrowser minimised, if any.
        /// </summary>
        public void RestoreBrowserClient()
        {
            string methodName = className + ".RestoreBrowserClient";
            logger.Entry(methodName);
            IntPtr window = minimizedBrowserWindow;
            minimizedBrowserWindow = IntPtr.Zero;
            if (window == IntPtr.Zero)
            {
                return;
            }
            try
            {
                NativeUtils.SendMessage(window, WM_SYSCOMMAND, SC_RESTORE, IntPtr.Zero);
                NativeUtils.SetForegroundWindow(window);
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        #endregion
    }
}
