using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZALLATRA.PDFProcessing;
using ZALLATRA.WebAutomation;

namespace ZALLATRA
{
    /// <summary>
    /// One command from the server (a run session, a config, a record or a debug trigger): its
    /// tasks, the output variables its tasks share, and the state of the elements and apps it
    /// works on.
    /// </summary>
    class ZALLATRACommand
    {
        private static string className = "ZALLATRACommand";
        private static RPALogger logger = RPALogger.GetLogger();

        /// <summary>
        /// A placeholder names an output variable and, optionally, a path into it:
        /// ${name}, ${name.key}, ${name.key.sub}, ${name.key[0]}.
        /// </summary>
        private static readonly Regex placeholderPattern = new Regex(@"\$\{\s*([^{}]+?)\s*\}");
        private static readonly Regex pathSegmentPattern = new Regex(@"\.([^.\[\]]+)|\[(\d+)\]");

        public DMSMessage dmsMessage;
        public string operation;
        public RunCommandStatus status = RunCommandStatus.yetToStart;
        public BaseData baseData;
        public RecordData recordData;
        public List<ZALLATRATask> tasks = new List<ZALLATRATask>();
        public int order;
        public int counter;
        public int cur_batch_op_threshold;
        public string batchFolderName;

        public WebDriverInfo driverInfo;
        public string currentBrowserWindowHandle;
        public List<string> unsupportedWebConfigTasks = new List<string>();
        public Dictionary<string, ExcelHolder> excelInstances = new Dictionary<string, ExcelHolder>();

        public ZALLATRAAutomationBase lastAutEle;
        public ZALLATRAAutomationBase lastParentAutEle;
        public ZALLATRAAutomationBase lastRootCtrlWin;
        public WindowsConfig lastRootWinConf;
        public int lastpId;
        public string appIdOrAppPath;
        public RECT trayRec;
        public Dictionary<string, List<ZALLATRAAutomationBase>> multiRootElementDict = new Dictionary<string, List<ZALLATRAAutomationBase>>();
        public Dictionary<string, ZALLATRAAutomationBase> rootElementDict = new Dictionary<string, ZALLATRAAutomationBase>();
        public Dictionary<string, RunTaskData> childAppRunTaskDataDict = new Dictionary<string, RunTaskData>();

        private readonly Dictionary<string, Dictionary<string, object>> outputVariables = new Dictionary<string, Dictionary<string, object>>();

        /// <summary>
        /// The task instances of the batch being run (tasks keeps those of every batch), the batch
        /// message they came with, and the ids a finished batch pointed to beyond itself.
        /// </summary>
        private List<ZALLATRATask> batchTasks = new List<ZALLATRATask>();
        private DMSMessage batchMessage;
        private DMSMessage nextBatchMessage;
        private List<ZALLATRATask> nextBatchTasks;
        private List<long> pendingNextTaskIds;
        private List<RunTaskResponse> batchResults = new List<RunTaskResponse>();
        private int batchNo;

        private ZALLATRATask configTask;
        private bool completed;
        private bool pauseRequested;
        private readonly object stateLock = new object();
        private readonly ManualResetEvent stopHandle = new ManualResetEvent(false);
        private readonly AutoResetEvent nextBatchHandle = new AutoResetEvent(false);
        private readonly AutoResetEvent resumeHandle = new AutoResetEvent(false);
        private readonly Stopwatch nextBatchWatch = new Stopwatch();

        /// <summary>
        /// How long a run waits for its next batch after sending the results of one; a DMS
        /// reconnect starts the wait again (ResetNextBatchWaitTime).
        /// </summary>
        private const int NEXT_BATCH_WAIT_TIME = AgentConstants.FIVE_MINUTES;

        /// <summary>
        /// A RUN creates the instance of each of its tasks at once, so a task type TaskClassMap
        /// does not know throws UnKnownTaskRecievedException here (FillSessionsInList reports it
        /// with unknownTask and drops the session).
        /// </summary>
        public ZALLATRACommand(DMSMessage dmsMessage)
        {
            this.dmsMessage = dmsMessage;
            operation = dmsMessage.msg.opr;
            baseData = dmsMessage.msg.rpaData as BaseData;
            recordData = dmsMessage.msg.rpaData as RecordData;
            if (operation == Operation.Run)
            {
                batchTasks = CreateBatchTasks(dmsMessage);
                batchMessage = dmsMessage;
            }
        }

        /// <summary>
        /// Creates the task class mapped to the step type and hands it its data and this command;
        /// null for a type TaskClassMap does not know.
        /// </summary>
        public ZALLATRATask CreateClassInstance(object data, string type, DMSMessage message)
        {
            string methodName = className + ".CreateClassInstance";
            logger.Entry(methodName);
            string taskClassName = type == null ? null : TaskClassMap.ClassNameForType(type);
            if (taskClassName == null)
            {
                logger.Error(methodName, "Unknown task type: " + type);
                return null;
            }
            ZALLATRATask task = (ZALLATRATask)Activator.CreateInstance(Type.GetType(taskClassName));
            task.rpaCommand = this;
            task.data = data;
            return task;
        }

        private List<ZALLATRATask> CreateBatchTasks(DMSMessage message)
        {
            string methodName = className + ".CreateBatchTasks";
            logger.Entry(methodName);
            List<ZALLATRATask> created = new List<ZALLATRATask>();
            RunData runData = message.msg.rpaData as RunData;
            foreach (RunTaskData taskData in runData?.tasks ?? new List<RunTaskData>())
            {
                ZALLATRATask task = CreateClassInstance(taskData, taskData.type, message);
                if (task == null)
                {
                    throw new UnKnownTaskRecievedException(ErrorMsgs.UNKNOWN_TASK);
                }
                created.Add(task);
            }
            tasks.AddRange(created);
            return created;
        }

        #region Execution

        /// <summary>
        /// Runs the command on the executer thread. A run goes through its batches here; a config,
        /// a record or a debug trigger only starts here and ends later through CompleteCommand
        /// (a dialog's answer, the user's selection, an abort or a timeout).
        /// </summary>
        public void Execute()
        {
            string methodName = className + ".Execute";
            logger.Entry(methodName);
            try
            {
                switch (operation)
                {
                    case Operation.Run:
                        ExecuteRun();
                        break;
                    case Operation.Config:
                        ExecuteConfig();
                        break;
                    case Operation.Record:
                        ExecuteRecord();
                        break;
                    case Operation.Trigger:
                        DesktopTriggerController.Controller.DebugTriggerDataReceived(this, dmsMessage.msg.triggerData as TriggerData);
                        break;
                    default:
                        CompleteCommand(ErrorCode.internalError, ErrorConstants.GetErrorMsg(ErrorCode.internalError));
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
                CompleteCommand(ErrorCodeFor(ex), ex.Message);
            }
        }

        /// <summary>
        /// Runs the batches of a session. After each batch its task results go to the server; a
        /// batch whose last task points to a task it does not hold waits for the next batch of the
        /// same session (AddNextBatch). A stopped run (ForceStopRunExecution, EXEC_CTRL) leaves
        /// without a result: whoever stopped it reports the error.
        /// </summary>
        private void ExecuteRun()
        {
            string methodName = className + ".ExecuteRun";
            logger.Entry(methodName);
            ZALLATRAAutomation automation = ZALLATRAAutomation.GetInstance();
            long sessionId = baseData.session_id;
            batchFolderName = sessionId.ToString();
            lock (stateLock)
            {
                if (status != RunCommandStatus.toDelete)
                {
                    status = RunCommandStatus.processing;
                }
            }
            RunTable.UpdateSessionStatus(sessionId, RunCommandStatus.processing);
            while (true)
            {
                RunData batchData = (RunData)batchMessage.msg.rpaData;
                cur_batch_op_threshold = batchData.op_threshold;
                batchNo = RunTable.GetBatchNoBasedOnSessionID(sessionId);
                batchResults = new List<RunTaskResponse>();
                logger.Info(methodName, string.Format("Session {0}: batch {1} with {2} task(s).", sessionId, batchNo, batchTasks.Count));
                bool flowEnded = RunBatch();
                if (IsStopped)
                {
                    logger.Info(methodName, string.Format("Session {0} stopped.", sessionId));
                    automation.RemoveRPACommandAndInitiateNext(this);
                    return;
                }
                SendBatchResult(batchData, flowEnded);
                TaskTable.DeleteTasksBasedOnBatchNoAndSessionId(sessionId, batchNo);
                if (flowEnded)
                {
                    break;
                }
                if (!WaitForNextBatch())
                {
                    if (IsStopped)
                    {
                        automation.RemoveRPACommandAndInitiateNext(this);
                        return;
                    }
                    CompleteCommand(ErrorCode.executionNextBatchNotReceived, ErrorConstants.GetErrorMsg(ErrorCode.executionNextBatchNotReceived));
                    return;
                }
            }
            CompleteCommand(ErrorCode.none);
        }

        /// <summary>
        /// Walks the batch from its first task along next_task_id. On success the first id is
        /// followed, unless no_def_branch says the task has no default branch. On failure the run
        /// ends, unless cont_on_error is set: then the error branch is followed, which is the
        /// second id when both branches are linked and the only id otherwise. True when the flow
        /// ended; false when the next task lies in a later batch.
        /// </summary>
        private bool RunBatch()
        {
            string methodName = className + ".RunBatch";
            logger.Entry(methodName);
            ZALLATRATask current = FirstTaskOfBatch();
            while (current != null)
            {
                if (!WaitWhilePaused() || IsStopped)
                {
                    return true;
                }
                RunTaskData taskData = current.runTaskData;
                bool succeeded = RunTask(current);
                if (IsStopped)
                {
                    return true;
                }
                List<long> nextIds = NextTaskIds(taskData, succeeded);
                if (nextIds == null || nextIds.Count == 0)
                {
                    return true;
                }
                current = batchTasks.FirstOrDefault(task => nextIds.Contains(task.runTaskData.task_id));
                if (current == null)
                {
                    pendingNextTaskIds = nextIds;
                    return false;
                }
            }
            return true;
        }

        private ZALLATRATask FirstTaskOfBatch()
        {
            if (pendingNextTaskIds != null)
            {
                ZALLATRATask pending = batchTasks.FirstOrDefault(task => pendingNextTaskIds.Contains(task.runTaskData.task_id));
                if (pending != null)
                {
                    return pending;
                }
            }
            return batchTasks.FirstOrDefault(task => task.runTaskData.is_starting_task) ?? batchTasks.FirstOrDefault();
        }

        /// <summary>
        /// Null when the run must end with this task's error.
        /// </summary>
        private static List<long> NextTaskIds(RunTaskData taskData, bool succeeded)
        {
            List<long> ids = taskData.next_task_id ?? new List<long>();
            if (succeeded)
            {
                return taskData.no_def_branch ? new List<long>() : ids.Take(1).ToList();
            }
            if (!taskData.cont_on_error)
            {
                return null;
            }
            return ids.Count > 1 ? ids.Skip(1).Take(1).ToList() : ids.Take(1).ToList();
        }

        /// <summary>
        /// One task: its task row, the contract checks (an error with no code of its own answers
        /// invalidServerContract), the waits before and after (d_before,
        /// d_after, in milliseconds like wait_for_el), PreRun and Run, then its result with the
        /// output under outputVariableName. An error becomes the task's error_code and message.
        /// </summary>
        private bool RunTask(ZALLATRATask task)
        {
            string methodName = className + ".RunTask";
            logger.Entry(methodName);
            RunTaskData taskData = task.runTaskData;
            TaskTableRowDetails row = new TaskTableRowDetails()
            {
                sessionId = baseData.session_id,
                taskID = taskData.task_id,
                batchNo = batchNo,
                taskStatus = RunTaskStatus.processing
            };
            TaskTable.InsertTaskDetails(row);
            RunTaskResponse response = new RunTaskResponse() { task_id = taskData.task_id };
            Stopwatch watch = Stopwatch.StartNew();
            bool succeeded = false;
            try
            {
                logger.Info(methodName, string.Format("Task {0} ({1}) started.", taskData.task_id, taskData.type));
                try
                {
                    task.ValidateServerContract();
                }
                catch (Exception ex) when (ErrorCodeFor(ex) == ErrorCode.unknownError)
                {
                    throw new InvalidServerContractException(ex.Message);
                }
                CommonUserData commonUserData = taskData.rpa_config?.c_user_data;
                if (commonUserData != null)
                {
                    task.ValidateCommonUserDataFormat();
                }
                WaitMilliseconds(commonUserData?.d_before);
                task.PreRun();
                task.Run();
                WaitMilliseconds(commonUserData?.d_after);
                response.status = true;
                row.outputDict = FillOutput(task, response, commonUserData == null || commonUserData.sendOutput);
                succeeded = true;
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
                response.status = false;
                response.error_code = ErrorCodeFor(ex);
                response.message = ex.Message.IsNonNullNonEmpty() ? ex.Message : ErrorConstants.GetErrorMsg(response.error_code);
            }
            watch.Stop();
            response.duration = watch.ElapsedMilliseconds;
            row.duration = watch.ElapsedMilliseconds;
            row.taskStatus = RunTaskStatus.completed;
            TaskTable.UpdateCompletedTask(row);
            if (!succeeded)
            {
                row.errorCode = response.error_code;
                row.errorMsg = response.message;
                TaskTable.UpdateErrorStatus(row);
            }
            logger.Info(methodName, string.Format("Task {0} ended, error code {1}, {2} ms.", taskData.task_id, (int)response.error_code, response.duration));
            batchResults.Add(response);
            return succeeded;
        }

        /// <summary>
        /// The task's output as {outputVariableName: data}, which the task row keeps. The reply
        /// carries it when send_op allows; above op_threshold the reply carries the task's
        /// truncatedData and the whole output goes up as a file (file_name).
        /// </summary>
        private Dictionary<string, object> FillOutput(ZALLATRATask task, RunTaskResponse response, bool sendOutput)
        {
            RunTaskData taskData = task.runTaskData;
            IOutputUserData outputUserData = task.outputUserData;
            if (taskData.outputVariableName == null || outputUserData == null)
            {
                return null;
            }
            Dictionary<string, object> data = RPAUtils.Deserialize<Dictionary<string, object>>(RPAUtils.Serialize(outputUserData));
            Dictionary<string, object> output = new Dictionary<string, object>() { { taskData.outputVariableName, data } };
            if (!sendOutput)
            {
                return output;
            }
            if (task.needsTruncate)
            {
                response.output = new Dictionary<string, object>() { { taskData.outputVariableName, task.truncatedData } };
                response.is_op_truncated = true;
                response.file_name = UploadOutputFile(taskData, output);
            }
            else
            {
                response.output = output;
            }
            return output;
        }

        /// <summary>
        /// Writes the whole output to a file in the batch folder and uploads it with the session,
        /// the task and the request id; null when the upload failed.
        /// </summary>
        private string UploadOutputFile(RunTaskData taskData, Dictionary<string, object> output)
        {
            string methodName = className + ".UploadOutputFile";
            logger.Entry(methodName);
            string json = RPAUtils.Serialize(output);
            if (json.Length > AgentConstants.NINE_MB_IN_BYTES)
            {
                throw new OutputDataLimitReachedException(ErrorMsgs.OUTPUT_DATA_MAX_SIZE);
            }
            string folder = Path.Combine(Application.UserAppDataPath, batchFolderName);
            Directory.CreateDirectory(folder);
            string fileName = string.Format("{0}_{1}.json", taskData.task_id, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            string filePath = Path.Combine(folder, fileName);
            File.WriteAllText(filePath, json);
            Dictionary<string, string> formData = new Dictionary<string, string>()
            {
                { AgentConstants.SESSION_ID_PARAM, baseData.session_id.ToString() },
                { AgentConstants.EXECUTED_TASK_PARAM, taskData.task_id.ToString() },
                { AgentConstants.DMS_UNIQUE_ID_PARAM, baseData.dms_unique_id }
            };
            List<StreamData> streams = new List<StreamData>() { new StreamData() { filePath = filePath, param = "file", fileName = fileName } };
            ZALLATRAResponse result = ZALLATRAAutomation.GetInstance().UploadToServer(AgentConstants.EXECUTE_URL, formData, streams);
            if (result?.status != AgentConstants.SUCCESS)
            {
                logger.Error(methodName, "Output file upload failed: " + result?.status);
                return null;
            }
            return fileName;
        }

        /// <summary>
        /// The batch's results: {"opr":"RUN","data":{dms_unique_id, session_id, trans_id,
        /// user_zuid, trans_time, is_debug, locale, result:[task results], is_completed}}, over
        /// the DMS link, or to the execute endpoint when above the DMS send size limit.
        /// </summary>
        private void SendBatchResult(RunData batchData, bool isCompleted)
        {
            string methodName = className + ".SendBatchResult";
            logger.Entry(methodName);
            Dictionary<string, object> data = new Dictionary<string, object>()
            {
                { AgentConstants.DMS_UNIQUE_ID, batchData.dms_unique_id },
                { RunTable.SESSSION_ID, batchData.session_id },
                { AgentConstants.TRANSACTION_ID, batchData.trans_id },
                { AgentConstants.USER_ZUID, batchData.user_zuid },
                { AgentConstants.TRANSACTION_TIME, batchData.trans_time },
                { AgentConstants.IS_DEBUG, batchData.is_debug },
                { AgentConstants.LOCALE, batchData.locale },
                { AgentConstants.RESULT, batchResults },
                { AgentConstants.IS_COMPLETED, isCompleted }
            };
            string json = RPAUtils.Serialize(new Dictionary<string, object>() { { "opr", operation }, { AgentConstants.DATA, data } });
            ZALLATRAAutomation automation = ZALLATRAAutomation.GetInstance();
            if (json.Length < ZALLATRAAutomation.dmsSendSizeLimit)
            {
                automation.SendJsonDataToServer(json);
                return;
            }
            Dictionary<string, string> formData = new Dictionary<string, string>()
            {
                { AgentConstants.SESSION_ID_PARAM, batchData.session_id.ToString() },
                { AgentConstants.EXECUTED_TASK_PARAM, RPAUtils.Serialize(data) },
                { AgentConstants.DMS_UNIQUE_ID_PARAM, batchData.dms_unique_id }
            };
            ZALLATRAResponse result = automation.UploadToServer(AgentConstants.EXECUTE_URL, formData, null);
            if (result?.status != AgentConstants.SUCCESS)
            {
                logger.Error(methodName, "Sending the executed tasks failed: " + result?.status);
                automation.SendErrorThroughDMS(batchMessage, ErrorCode.exeOutputInternalServerError);
            }
        }

        /// <summary>
        /// A further batch of this session (AddRPACommand); its tasks are created at once, so an
        /// unknown type throws UnKnownTaskRecievedException to the caller.
        /// </summary>
        public void AddNextBatch(DMSMessage message)
        {
            string methodName = className + ".AddNextBatch";
            logger.Entry(methodName);
            List<ZALLATRATask> created = CreateBatchTasks(message);
            lock (stateLock)
            {
                nextBatchMessage = message;
                nextBatchTasks = created;
            }
            nextBatchHandle.Set();
        }

        private bool WaitForNextBatch()
        {
            string methodName = className + ".WaitForNextBatch";
            logger.Entry(methodName);
            long sessionId = baseData.session_id;
            lock (stateLock)
            {
                if (status == RunCommandStatus.toDelete)
                {
                    return false;
                }
                status = RunCommandStatus.waitingForNextBatch;
                nextBatchWatch.Restart();
            }
            RunTable.UpdateSessionStatus(sessionId, RunCommandStatus.waitingForNextBatch);
            while (true)
            {
                long remaining;
                lock (stateLock)
                {
                    if (status == RunCommandStatus.toDelete)
                    {
                        return false;
                    }
                    if (nextBatchMessage != null)
                    {
                        batchMessage = nextBatchMessage;
                        batchTasks = nextBatchTasks;
                        dmsMessage = batchMessage;
                        baseData = batchMessage.msg.rpaData as BaseData;
                        nextBatchMessage = null;
                        nextBatchTasks = null;
                        status = pauseRequested ? RunCommandStatus.toBePaused : RunCommandStatus.processing;
                        break;
                    }
                    remaining = NEXT_BATCH_WAIT_TIME - nextBatchWatch.ElapsedMilliseconds;
                }
                if (remaining <= 0)
                {
                    logger.Info(methodName, string.Format("Next batch of session {0} not received.", sessionId));
                    return false;
                }
                WaitHandle.WaitAny(new WaitHandle[] { nextBatchHandle, stopHandle }, (int)Math.Min(remaining, int.MaxValue));
            }
            RunTable.UpdateSessionStatus(sessionId, RunCommandStatus.processing);
            return true;
        }

        /// <summary>
        /// A reconnect of the DMS link starts the wait for the next batch again, as the server
        /// could not send it while the link was down.
        /// </summary>
        public void ResetNextBatchWaitTime()
        {
            string methodName = className + ".ResetNextBatchWaitTime";
            logger.Entry(methodName);
            lock (stateLock)
            {
                if (status == RunCommandStatus.waitingForNextBatch)
                {
                    nextBatchWatch.Restart();
                }
            }
        }

        /// <summary>
        /// Pause of execution: the run stops before its next task (toBePaused, then paused).
        /// </summary>
        public void PauseRun()
        {
            string methodName = className + ".PauseRun";
            logger.Entry(methodName);
            lock (stateLock)
            {
                pauseRequested = true;
                if (status == RunCommandStatus.processing)
                {
                    status = RunCommandStatus.toBePaused;
                }
            }
        }

        public void ResumeRun()
        {
            string methodName = className + ".ResumeRun";
            logger.Entry(methodName);
            lock (stateLock)
            {
                pauseRequested = false;
                if (status == RunCommandStatus.toBePaused)
                {
                    status = RunCommandStatus.processing;
                }
            }
            resumeHandle.Set();
        }

        /// <summary>
        /// Blocks while execution is paused; the run table keeps the paused and resume times.
        /// False when the run was stopped meanwhile.
        /// </summary>
        private bool WaitWhilePaused()
        {
            string methodName = className + ".WaitWhilePaused";
            long sessionId = baseData.session_id;
            lock (stateLock)
            {
                if (!pauseRequested)
                {
                    return status != RunCommandStatus.toDelete;
                }
                status = RunCommandStatus.paused;
            }
            logger.Info(methodName, string.Format("Session {0} paused.", sessionId));
            RunTable.SetTimeAndStatus(sessionId, RunCommandStatus.paused);
            while (true)
            {
                lock (stateLock)
                {
                    if (status == RunCommandStatus.toDelete)
                    {
                        return false;
                    }
                    if (!pauseRequested)
                    {
                        status = RunCommandStatus.processing;
                        break;
                    }
                }
                WaitHandle.WaitAny(new WaitHandle[] { resumeHandle, stopHandle });
            }
            logger.Info(methodName, string.Format("Session {0} resumed.", sessionId));
            RunTable.SetTimeAndStatus(sessionId, RunCommandStatus.toBeResumed);
            RunTable.UpdateSessionStatus(sessionId, RunCommandStatus.processing);
            return true;
        }

        /// <summary>
        /// Ends a run at its next task: status toDelete, and any wait (pause, next batch, the
        /// delays of a task) is cut short.
        /// </summary>
        public void StopExecution()
        {
            string methodName = className + ".StopExecution";
            logger.Entry(methodName);
            lock (stateLock)
            {
                status = RunCommandStatus.toDelete;
            }
            stopHandle.Set();
        }

        private bool IsStopped
        {
            get
            {
                lock (stateLock)
                {
                    return status == RunCommandStatus.toDelete;
                }
            }
        }

        private void WaitMilliseconds(string value)
        {
            int milliseconds;
            if (value.IsNonNullNonEmpty() && int.TryParse(value, out milliseconds) && milliseconds > 0)
            {
                stopHandle.WaitOne(milliseconds);
            }
        }

        /// <summary>
        /// The config's task checks its contract and either answers at once (Config) or, for the
        /// tasks that pick an element on screen, starts the highlight under the config timer.
        /// </summary>
        private void ExecuteConfig()
        {
            string methodName = className + ".ExecuteConfig";
            logger.Entry(methodName);
            ConfigData configData = dmsMessage.msg.rpaData as ConfigData;
            configTask = CreateClassInstance(configData, configData?.type, dmsMessage);
            if (configTask == null)
            {
                CompleteCommand(ErrorCode.unknownTask, ErrorMsgs.UNKNOWN_TASK);
                return;
            }
            tasks.Add(configTask);
            SetAppIdOrAppPath(configData.app_list);
            try
            {
                configTask.ValidateConfigServerContract();
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
                CompleteCommand(ErrorCode.invalidServerContract, ex.Message);
                return;
            }
            ZALLATRAAutomation automation = ZALLATRAAutomation.GetInstance();
            if (configTask.ShouldHideActiveBrowser)
            {
                automation.MinimizeActiveBrowser();
            }
            if (configTask.ConfigureNeedsMouseHoverHighlight)
            {
                StartElementSelection();
                return;
            }
            object confOut = null;
            configTask.Config(ref confOut);
        }

        /// <summary>
        /// Desktop element selection (Windows-only): the help tip unless skipped (its closing
        /// starts the hook and the mouse tracker), else the hook and tracker at once; the config
        /// timer aborts the config with operationTimeout after a minute without a selection.
        /// </summary>
        private void StartElementSelection()
        {
            string methodName = className + ".StartElementSelection";
            logger.Entry(methodName);
            ZALLATRAAutomation automation = ZALLATRAAutomation.GetInstance();
            ZALLATRAForm form = automation.zallatraInst;
            lock (automation.lockConfigTimer)
            {
                automation.configTimer?.Dispose();
                automation.configTimer = new System.Timers.Timer(AgentConstants.SIXTY_SECONDS) { AutoReset = false };
                automation.configTimer.Elapsed += (sender, e) => ConfigTimedOut();
                automation.configWatch.Restart();
                automation.configTimer.Start();
            }
            if (automation.mouseTracker == null)
            {
                automation.mouseTracker = new MouseTracker();
            }
            if (RPASettings.GetValueWithOutDecrypt(AgentConstants.RPASettings.configHelpTipSkipped) == AgentConstants.RPASettings.TRUE)
            {
                form.Invoke(form.callInUIThreadDelegate);
            }
            else
            {
                form.Invoke(form.invokeTutorialInUITreadDelegateObj);
            }
        }

        private void ConfigTimedOut()
        {
            string methodName = className + ".ConfigTimedOut";
            logger.Entry(methodName);
            ZALLATRAAutomation automation = ZALLATRAAutomation.GetInstance();
            lock (automation.lockConfigTimer)
            {
                if (automation.commandInProgress != this)
                {
                    return;
                }
                if (RPASettings.GetValueWithOutDecrypt(AgentConstants.RPASettings.indicateElementTipSkipped) != AgentConstants.RPASettings.TRUE)
                {
                    automation.zallatraInst.BeginInvoke(automation.zallatraInst.invokeHelpTipForConfigTimeout);
                }
                automation.AbortConfigOperation(this, ErrorCode.operationTimeout, ErrorConstants.GetErrorMsg(ErrorCode.operationTimeout));
            }
        }

        /// <summary>
        /// The config task's own abort (closing its dialog or its client window).
        /// </summary>
        public void AbortConfig()
        {
            string methodName = className + ".AbortConfig";
            logger.Entry(methodName);
            configTask?.AbortConfigOperation();
        }

        /// <summary>
        /// The recorder window; its Start and Stop drive the recording, which ends the command.
        /// </summary>
        private void ExecuteRecord()
        {
            string methodName = className + ".ExecuteRecord";
            logger.Entry(methodName);
            if (recordData?.app_list == null)
            {
                CompleteCommand(ErrorCode.invalidServerContract, ErrorConstants.GetErrorMsg(ErrorCode.invalidServerContract));
                return;
            }
            SetAppIdOrAppPath(recordData.app_list);
            order = 1;
            batchFolderName = recordData.rpa_record_id;
            ZALLATRAAutomation automation = ZALLATRAAutomation.GetInstance();
            automation.MinimizeActiveBrowser();
            automation.zallatraInst.Invoke(automation.zallatraInst.invokeInUIThreadDelegeteObj);
        }

        /// <summary>
        /// The key an app of a CONFIG or RECORD app list is compared under (IsAppInConfiguredAppList):
        /// its app id without the shell prefix, else its path, as the tracker sets appIdOrAppPath.
        /// </summary>
        private static void SetAppIdOrAppPath(List<AppDetails> appList)
        {
            foreach (AppDetails app in appList ?? new List<AppDetails>())
            {
                app.appIdOrAppPath = ExtensionClass.IsNullOrEmpty(app.app_id) ? app.app_path : RPAUtils.RemoveAppIdPrefix(app.app_id);
            }
        }

        /// <summary>
        /// Ends the command once: an error goes to the server with its code and message, a run's
        /// session leaves the run table, and the next command starts.
        /// </summary>
        public void CompleteCommand(ErrorCode errorCode, string message = null)
        {
            string methodName = className + ".CompleteCommand";
            logger.Entry(methodName);
            lock (stateLock)
            {
                if (completed)
                {
                    logger.Info(methodName, "Command already completed.");
                    return;
                }
                completed = true;
            }
            logger.Info(methodName, string.Format("{0} completed with error code {1}.", operation, (int)errorCode));
            ZALLATRAAutomation automation = ZALLATRAAutomation.GetInstance();
            if (errorCode != ErrorCode.none)
            {
                automation.SendErrorThroughDMS(dmsMessage, errorCode, message ?? ErrorConstants.GetErrorMsg(errorCode));
            }
            if (operation == Operation.Run)
            {
                long sessionId = baseData.session_id;
                TaskTable.DeleteTasksBasedOnBatchNoAndSessionId(sessionId, batchNo);
                RunTable.DeleteSessionBasedonSessionId(sessionId);
            }
            else
            {
                if (operation == Operation.Config)
                {
                    lock (automation.lockConfigTimer)
                    {
                        automation.configTimer?.Stop();
                    }
                }
                automation.RestoreBrowserClient();
            }
            lock (stateLock)
            {
                status = RunCommandStatus.completed;
            }
            automation.RemoveRPACommandAndInitiateNext(this);
        }

        /// <summary>
        /// The ErrorCode a task or command failure is reported with.
        /// </summary>
        public static ErrorCode ErrorCodeFor(Exception ex)
        {
            switch (ex)
            {
                case UnKnownTaskRecievedException _: return ErrorCode.unknownTask;
                case InvalidServerContractException _: return ErrorCode.invalidServerContract;
                case OutputVariableNotFoundException _: return ErrorCode.outputVariableNotFound;
                case ApplicationClosedException _: return ErrorCode.applicationClosed;
                case OpenAppNotFoundException _: return ErrorCode.openAppNotFound;
                case System.ComponentModel.Win32Exception _: return ErrorCode.applicationNotFound;
                case ManualUpdateInitiatedException _: return ErrorCode.userInitiatedManualUpdate;
                case InternalErrorException _: return ErrorCode.internalError;
                case OutputDataLimitReachedException _: return ErrorCode.outputReachedMaxSize;
                case FileSizeLimitReachedException _: return ErrorCode.maxFileSizeExceeded;
                case IncorrectPDFPasswordException _: return ErrorCode.passwordRqdOrIncorrect;
                case PDFPageNotFoundException _: return ErrorCode.pdfPageNotFound;
                case KeyTextNotFoundException _: return ErrorCode.keyTextNotFound;
                case InvalidUnzipPassswordException _: return ErrorCode.ffInvalidUnzipPassword;
                case FileFolderInUseException _: return ErrorCode.ffFileOrFolderInUse;
                case DestinationSubfolderException _: return ErrorCode.ffDestinationSubfolder;
                case InvalidFileOrFolderException _:
                case FileNotFoundException _:
                case DirectoryNotFoundException _: return ErrorCode.ffInvalidFileOrFolder;
                case BrowserNotInstalledException _: return ErrorCode.browserNotFound;
                case ElementDisabledException _: return ErrorCode.elementDisabled;
                case ElementInVisibleException _: return ErrorCode.elementInvisible;
                case InvalidURLException _: return ErrorCode.invalidURL;
                case ItemNotFoundException _: return ErrorCode.optionNotFound;
                case ExcelNotInstalled _: return ErrorCode.excelNotInstalled;
                case ExcelFileNotFoundException _: return ErrorCode.excelFileNotFound;
                case ExcelOperationCancelledException _: return ErrorCode.excelOperationCancelledByUser;
                case ExcelIncorrectPasswordException _: return ErrorCode.excelIncorrectOpenPassword;
                case ExcelIncorrectModifyPasswordException _: return ErrorCode.excelIncorrectModifyPassword;
                case ExcelInvalidRangeException _: return ErrorCode.excelInvalidRange;
                case ExcelSheetNotFoundException _: return ErrorCode.excelSheetNotExist;
                case ExcelMaxRowColumnReachedException _: return ErrorCode.excelMaxRowColumnReached;
                case ExcelDuplicateHeadersFoundException _:
                case ExcelEmptyHeaderFoundException _: return ErrorCode.excelEmptyOrDuplicateColumnName;
                case ExcelTableNotFoundException _: return ErrorCode.excelTableNotFound;
                case InvalidDataException _: return ErrorCode.dataStructureMismatch;
            }
            // UI Automation's ElementNotAvailableException (UIAutomationTypes, absent on Mono) and
            // Selenium's NoSuchElementException are told by name.
            string typeName = ex.GetType().Name;
            if (typeName == "ElementNotAvailableException" || typeName == "NoSuchElementException")
            {
                return ErrorCode.elementNotAvailable;
            }
            return ErrorCode.unknownError;
        }

        #endregion

        #region Output variables

        /// <summary>
        /// Puts the values of earlier tasks' output variables into the text. The server's
        /// placeholder syntax is not in the tree; the one read here is ${name} for a whole
        /// variable (its only value when it holds one, besides o_type; else the variable as JSON)
        /// and ${name.key}, ${name.key.sub}, ${name.key[0]} for a value inside it. A string value
        /// goes in as it is, any other as JSON. A placeholder naming no stored variable or value
        /// throws OutputVariableNotFoundException (outputVariableNotFound). isParamRequired is the
        /// callers' log flag: the int 1 (the first attempt of a retry loop) or ReplaceType.NotKeyring
        /// (a path, not a secret) let the substitution be logged; without it (passwords, typed
        /// text) nothing of the values is logged. The agent holds no keyring values, so NotKeyring
        /// changes nothing else. A null text stays null.
        /// </summary>
        public string ReplaceText(string text, object isParamRequired = null)
        {
            string methodName = className + ".ReplaceText";
            if (text == null || text.IndexOf("${", StringComparison.Ordinal) < 0)
            {
                return text;
            }
            string result = placeholderPattern.Replace(text, match => ValueText(ResolvePlaceholder(match.Groups[1].Value)));
            bool logValues = isParamRequired is ReplaceType || (isParamRequired is int flag && flag == 1);
            if (logValues)
            {
                logger.Info(methodName, string.Format("'{0}' replaced with '{1}'.", text, result));
            }
            return result;
        }

        private JToken ResolvePlaceholder(string placeholder)
        {
            Match nameMatch = Regex.Match(placeholder, @"^[^.\[\]]+");
            string name = nameMatch.Value.Trim();
            Dictionary<string, object> variable;
            lock (outputVariables)
            {
                if (!outputVariables.TryGetValue(name, out variable))
                {
                    throw new OutputVariableNotFoundException(string.Format("Output variable '{0}' not found.", name));
                }
            }
            JToken token = JToken.FromObject(variable);
            string rest = placeholder.Substring(nameMatch.Length);
            if (rest.Length == 0)
            {
                List<JProperty> values = ((JObject)token).Properties().Where(p => p.Name != "o_type").ToList();
                return values.Count == 1 ? values[0].Value : token;
            }
            int position = 0;
            foreach (Match segment in pathSegmentPattern.Matches(rest))
            {
                if (segment.Index != position)
                {
                    break;
                }
                position += segment.Length;
                if (segment.Groups[1].Success)
                {
                    token = (token as JObject)?[segment.Groups[1].Value];
                }
                else
                {
                    JArray array = token as JArray;
                    int index = int.Parse(segment.Groups[2].Value);
                    token = array != null && index < array.Count ? array[index] : null;
                }
                if (token == null)
                {
                    break;
                }
            }
            if (token == null || position != rest.Length)
            {
                throw new OutputVariableNotFoundException(string.Format("Output variable value '{0}' not found.", placeholder));
            }
            return token;
        }

        private static string ValueText(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Null:
                    return string.Empty;
                case JTokenType.String:
                    return token.Value<string>();
                case JTokenType.Boolean:
                    return token.Value<bool>() ? "true" : "false";
                case JTokenType.Integer:
                case JTokenType.Float:
                    return Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);
                default:
                    return token.ToString(Formatting.None);
            }
        }

        public void AddOutputVariable(string name, Dictionary<string, object> data)
        {
            lock (outputVariables)
            {
                outputVariables[name] = data;
            }
        }

        public void ModifyOutputVariable(string name, Dictionary<string, object> data)
        {
            lock (outputVariables)
            {
                if (outputVariables.TryGetValue(name, out Dictionary<string, object> existing))
                {
                    foreach (KeyValuePair<string, object> entry in data)
                    {
                        existing[entry.Key] = entry.Value;
                    }
                }
                else
                {
                    outputVariables[name] = data;
                }
            }
        }

        #endregion

        /// <summary>
        /// The element under the pointer with its rectangle (a recorded step's image), and its
        /// parent, which the config tasks' highlight filters and GetRightAutomationBase read
        /// (lastParentAutEle).
        /// </summary>
        public void UpdateElementSpec(ZALLATRAAutomationBase automationBase)
        {
            lastAutEle = automationBase;
            automationBase.StoreBoundingRectangle();
            lastParentAutEle = automationBase.GetParent();
        }

        /// <summary>
        /// Whether the config task would take this element: the task may first swap it for the one
        /// it works on (a label's check box, a dialog's window); the element must be in a system
        /// file dialog or an app of the config's app list (the app of the element's own process, as
        /// MouseTracker.UpdateAppSpec finds it), and of a kind the task accepts.
        /// </summary>
        public bool IsAutobaseHighlightAllowedForCurrentConfig(int x, int y, ref ZALLATRAAutomationBase automationBase)
        {
            UIAutomationTask task = configTask as UIAutomationTask;
            if (task == null || automationBase == null)
            {
                return false;
            }
            automationBase = task.GetRightAutomationBase(x, y, automationBase);
            string appOfElement = RPAUtils.RemoveAppIdPrefix(RPAUtils.GetAppIdOrPathByPid(automationBase.GetPId(), out string appPath));
            return (task.IsAutoBaseFromSystemDialog(automationBase) || task.IsAppInConfiguredAppList(ExtensionClass.IsNullOrEmpty(appOfElement) ? appPath : appOfElement))
                && task.IsHighlightAllowedInConfig(automationBase);
        }

        public bool IsAutobaseHighlightAllowedForCurrentConfig(ref ZALLATRAAutomationBase automationBase)
        {
            string methodName = className + ".IsAutobaseHighlightAllowedForCurrentConfig";
            logger.Entry(methodName);
            System.Drawing.Point point = Cursor.Position;
            return IsAutobaseHighlightAllowedForCurrentConfig(point.X, point.Y, ref automationBase);
        }

        /// <summary>
        /// Whether the recording already holds an openApp step for this app (app id, else path).
        /// </summary>
        public bool IsAppInRecordedAppList(string appIdOrPath)
        {
            string methodName = className + ".IsAppInRecordedAppList";
            logger.Entry(methodName);
            return tasks.Any(task => task.recordTaskData?.type == "openApp" && task.recordTaskData.win_config != null &&
                (ExtensionClass.IsNullOrEmpty(task.recordTaskData.win_config.app_id) ? task.recordTaskData.win_config.app_path : task.recordTaskData.win_config.app_id) == appIdOrPath);
        }

        public void SetAppToForeGroundApp(Process process)
        {
            string methodName = className + ".SetAppToForeGroundApp";
            logger.Entry(methodName);
            process.Refresh();
            IntPtr hwnd = process.MainWindowHandle;
            if (hwnd == IntPtr.Zero)
            {
                // A packaged app's window belongs to its frame host process.
                hwnd = Process.GetProcessesByName("ApplicationFrameHost").Select(host => host.MainWindowHandle).FirstOrDefault(handle => handle != IntPtr.Zero);
            }
            if (hwnd == IntPtr.Zero || !BringProcessFront(hwnd))
            {
                logger.Info(methodName, "Unable to bring the app of process " + process.Id + " to the front.");
            }
        }

        /// <summary>
        /// Restores the window if it is minimised and makes it the foreground window, attaching to
        /// the input of the window now in front so that Windows allows the switch; true when it is
        /// in front. False where user32 is missing.
        /// </summary>
        public bool BringProcessFront(IntPtr hwnd)
        {
            string methodName = className + ".BringProcessFront";
            logger.Entry(methodName);
            try
            {
                if (NativeUtils.IsIconic(hwnd))
                {
                    NativeUtils.ShowWindow(hwnd, NativeUtils.SW_RESTORE);
                }
                uint foregroundThread = NativeUtils.GetWindowThreadProcessId(NativeUtils.GetForegroundWindow(), out uint foregroundPid);
                uint currentThread = NativeUtils.GetCurrentThreadId();
                bool attached = foregroundThread != currentThread && NativeUtils.AttachThreadInput(currentThread, foregroundThread, true);
                NativeUtils.SetForegroundWindow(hwnd);
                if (attached)
                {
                    NativeUtils.AttachThreadInput(currentThread, foregroundThread, false);
                }
                return NativeUtils.GetForegroundWindow() == hwnd;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                logger.Error(methodName, ex.Message);
                return false;
            }
        }
    }
}
