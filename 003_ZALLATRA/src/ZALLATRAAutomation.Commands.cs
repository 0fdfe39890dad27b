using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ZALLATRA
{
    /// <summary>
    /// The command side of the controller: the queue of run sessions and its executer thread, the
    /// apps the runs started, and the config and record flows.
    /// </summary>
    partial class ZALLATRAAutomation
    {
        #region Config uploads

        public void SendHttpConfigData(Dictionary<string, string> parameters, List<StreamData> streams)
        {
            throw new NotImplementedException("[flows]");
        }

        public void SendBulkConfigData(ConfigData configData, List<UploadFileInfo> files)
        {
            throw new NotImplementedException("[flows]");
        }

        #endregion

        #region Command queue

        private void AddRPACommand(ZALLATRACommand command)
        {
            throw new NotImplementedException("[flows]");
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

        public void StartCommandQueueExecuter()
        {
            throw new NotImplementedException("[flows]");
        }

        public void StopExecutionThread()
        {
            string methodName = className + ".StopExecutionThread";
            logger.Entry(methodName);
            stopExecution = true;
            commandListQueueHandle.Set();
        }

        public void RemoveRPACommandAndInitiateNext(ZALLATRACommand command, bool initiateNext = true)
        {
            throw new NotImplementedException("[flows]");
        }

        public void ForceStopRunExecution(bool sendError = false)
        {
            string methodName = className + ".ForceStopRunExecution";
            logger.Entry(methodName);
            if (commandInProgress != null && commandInProgress.operation == Operation.Run)
            {
                commandInProgress.status = RunCommandStatus.toDelete;
            }
        }

        public void SendErrorForTheCommandInProgress(ErrorCode errorCode)
        {
            string methodName = className + ".SendErrorForTheCommandInProgress";
            logger.Entry(methodName);
            if (commandInProgress != null)
            {
                SendErrorThroughDMS(commandInProgress.dmsMessage, errorCode);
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

        public void ExecutePauseAction()
        {
            throw new NotImplementedException("[flows]");
        }

        public void ExecuteResumeAction()
        {
            throw new NotImplementedException("[flows]");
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
                if (runningAppDict.TryGetValue(appDetails.appIdOrAppPath, out appInfo) && !appInfo.process.HasExited)
                {
                    return true;
                }
                runningAppDict.Remove(appDetails.appIdOrAppPath);
                appInfo = null;
                return false;
            }
        }

        public void GetProcessIdFromRunningAppDict(string appIdOrAppPath, out int processId)
        {
            processId = 0;
            if (GetProcessInfoFromRunningAppDict(new AppDetails() { appIdOrAppPath = appIdOrAppPath }, out AppInfo appInfo))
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

        public void AbortConfigOperation(ZALLATRACommand command, ErrorCode errorCode = ErrorCode.none, string message = null)
        {
            throw new NotImplementedException("[flows]");
        }

        public void AbortRecordingOperation(ZALLATRACommand command, bool sendError)
        {
            throw new NotImplementedException("[flows]");
        }

        public void AbortConfigOrRecord(ZALLATRACommand command, ErrorCode errorCode)
        {
            throw new NotImplementedException("[flows]");
        }

        public void CloseConfigHolder(ExcelHolder holder)
        {
            throw new NotImplementedException("[excel]");
        }

        public void ExcelInstanceIdleNotification(ExcelHolder holder)
        {
            throw new NotImplementedException("[excel]");
        }

        public ZALLATRAAutomationBase GetElementFromMultiRootWindow(ZALLATRAAutomationBase root, UIElementDetails elementDetails, uint timeout, uint interval)
        {
            throw new NotImplementedException("[desktop]");
        }

        public void StartListeningHighlightPauseResumeAction()
        {
            throw new NotImplementedException("[desktop]");
        }

        public void StopListeningHighlightPauseResumeAction()
        {
            throw new NotImplementedException("[desktop]");
        }

        public void UpdateHighlightAndLastWinAutomation(ZALLATRAAutomationBase automationBase)
        {
            throw new NotImplementedException("[desktop]");
        }

        public void StartRecording()
        {
            throw new NotImplementedException("[desktop]");
        }

        public void StopRecording()
        {
            throw new NotImplementedException("[desktop]");
        }

        public void CancelRecording(bool sendError)
        {
            throw new NotImplementedException("[desktop]");
        }

        public void StopHighlight()
        {
            throw new NotImplementedException("[desktop]");
        }

        public void StopHighlightAndRestoreBrowserClient()
        {
            throw new NotImplementedException("[flows]");
        }

        public void MinimizeActiveBrowser()
        {
            throw new NotImplementedException("[flows]");
        }

        public void RestoreBrowserClient()
        {
            throw new NotImplementedException("[flows]");
        }

        #endregion
    }
}
