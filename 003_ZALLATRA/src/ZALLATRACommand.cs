using System;
using System.Collections.Generic;
using System.Diagnostics;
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

        public ZALLATRACommand(DMSMessage dmsMessage)
        {
            this.dmsMessage = dmsMessage;
            operation = dmsMessage.msg.opr;
            baseData = dmsMessage.msg.rpaData as BaseData;
            recordData = dmsMessage.msg.rpaData as RecordData;
        }

        /// <summary>
        /// Creates the task class mapped to the step type and hands it its data and this command.
        /// </summary>
        public ZALLATRATask CreateClassInstance(object data, string type, DMSMessage message)
        {
            string methodName = className + ".CreateClassInstance";
            logger.Entry(methodName);
            string taskClassName = TaskClassMap.ClassNameForType(type);
            if (taskClassName == null)
            {
                return null;
            }
            ZALLATRATask task = (ZALLATRATask)Activator.CreateInstance(Type.GetType(taskClassName));
            task.rpaCommand = this;
            task.data = data;
            return task;
        }

        public string ReplaceText(string text, object isParamRequired = null)
        {
            throw new NotImplementedException("[flows]");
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

        public void CompleteCommand(ErrorCode errorCode, string message = null)
        {
            throw new NotImplementedException("[flows]");
        }

        public void ResetNextBatchWaitTime()
        {
            throw new NotImplementedException("[flows]");
        }

        public void UpdateElementSpec(ZALLATRAAutomationBase automationBase)
        {
            throw new NotImplementedException("[desktop]");
        }

        public bool IsAutobaseHighlightAllowedForCurrentConfig(int x, int y, ref ZALLATRAAutomationBase automationBase)
        {
            throw new NotImplementedException("[desktop]");
        }

        public bool IsAutobaseHighlightAllowedForCurrentConfig(ref ZALLATRAAutomationBase automationBase)
        {
            throw new NotImplementedException("[desktop]");
        }

        public bool IsAppInRecordedAppList(string appIdOrPath)
        {
            throw new NotImplementedException("[desktop]");
        }

        public void SetAppToForeGroundApp(Process process)
        {
            throw new NotImplementedException("[desktop]");
        }

        public bool BringProcessFront(IntPtr hwnd)
        {
            throw new NotImplementedException("[desktop]");
        }
    }
}
