/*
 * Base class for an automation task that is configured, recorded or run for a server command. The
 * payload sits in the untyped data property and is read through as-cast views, so each view is
 * null unless data has that type. Subclasses supply the Config, Record, Run and validation steps.
 * The shared methods here check wait times, send a finished configuration back to the server and
 * stop the mouse hook, publish a task's output as a variable, and wait for a child application's
 * process to appear. Results and state flow through rpaCommand, which holds the DMS message, the
 * output variables and the child application table.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Threading;


using System.Windows.Automation;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ZALLATRA
{
    internal abstract class ZALLATRATask
    {
        public ZALLATRACommand rpaCommand;
        public string fileName;
        public string strFile; 

        public object data { get; set; }
        /// <summary>
        /// Reads through rpaCommand, so rpaCommand must be assigned before message, PostConfig or
        /// any other member that uses it.
        /// </summary>
        public DMSMessage message { get { return rpaCommand.dmsMessage; } }
        protected ConfigData confData { get { return data as ConfigData; } }
        public RecordTaskData recordTaskData { get { return data as RecordTaskData; } }
        public RunTaskData runTaskData { get { return data as RunTaskData; } }

        protected ZALLATRAAutomation zallatraAutomation = ZALLATRAAutomation.GetInstance();
        /// <summary>
        /// Defaults to null, which makes AddOutputVariable return without doing anything unless a
        /// subclass supplies output data.
        /// </summary>
        public virtual IOutputUserData outputUserData { get { return null; } }
        public virtual bool needsTruncate { get { return false; } }
        public virtual Dictionary<string, object> truncatedData { get { return null; } }

        protected UIElementDetails jm;

        protected readonly RPALogger logger = RPALogger.GetLogger();

        private readonly string className = "ZALLATRATask";

        public virtual bool ConfigureNeedsMouseHoverHighlight { get { return true; } }
        public virtual bool ConfigureNeedsZALLATRAClient { get { return false; } }
        public virtual bool ShouldHideActiveBrowser { get { return true; } }
        public virtual List<AppDetails> configuredAppList { get { return null; } }

        public abstract bool Config(ref object confOut, object confIn = null);

        public virtual void AbortConfigOperation()
        {
        }

        public abstract void Run();

        public abstract void PreRun();

        public abstract bool Record(ref object recOut, object recIn = null);

        /// <summary>
        /// Chooses by payload type: run data is checked first, then record data. Any other payload,
        /// or a null one, throws InvalidOperationException.
        /// </summary>
        public void ValidateServerContract()
        {
            string methodName = className + ".ValidateServerContract";
            logger.Entry(methodName);
            if (runTaskData != null)
                ValidateRunServerContract();
            else if (recordTaskData != null)
                ValidateRecordServerContract();
            else
                throw new InvalidOperationException();
        }

        public abstract void ValidateConfigServerContract();
        public abstract void ValidateRunServerContract();
        public abstract void ValidateRecordServerContract();

        /// <summary>
        /// Each non-empty wait value is first passed through rpaCommand.ReplaceText and written
        /// back, then parsed only to prove it is an integer. Example: "abc" raises
        /// InvalidDataException, while a numeric value too large for int raises OverflowException,
        /// which is not a FormatException and is rethrown as is.
        /// </summary>
        public void ValidateCommonUserDataFormat()
        {
            string methodName = className + ".ValidateCommonUserDataFormat";
            logger.Entry(methodName);

            CommonUserData commonUserData = this.runTaskData.rpa_config.c_user_data;

            try
            {
                if(commonUserData.wait_for_el.IsNonNullNonEmpty())
                {
                    commonUserData.wait_for_el = rpaCommand.ReplaceText(commonUserData.wait_for_el);
                    int.Parse(commonUserData.wait_for_el);
                }

                //validation for wait after operation
                if(commonUserData.d_after.IsNonNullNonEmpty())
                {
                    commonUserData.d_after = rpaCommand.ReplaceText(commonUserData.d_after);
                    int.Parse(commonUserData.d_after);
                }

                //validation for wait before operation
                if (commonUserData.d_before.IsNonNullNonEmpty())
                {
                    commonUserData.d_before = rpaCommand.ReplaceText(commonUserData.d_before);
                    int.Parse(commonUserData.d_before);
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
                if (ex is FormatException)
                {
                    throw new InvalidDataException("Wait time should be of integer type");
                }
                else
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// The screenshot is attached only when its Base64 length is under dmsSendSizeLimit, yet
        /// that length is passed to SendJsonDataToServer either way. app_list is cleared so the
        /// application list is not sent back.
        /// </summary>
        public void PostConfig()
        {
            string methodName = className + ".PostConfig";
            logger.Entry(methodName);

            string img = RPAUtils.ImageToBase64();
            logger.Info(methodName, "baseImg.Length:" + img.Length, false);
            if (img.Length < ZALLATRAAutomation.dmsSendSizeLimit)
                this.confData.img_cnt = img;

            confData.app_list = null;

            ConfigResponse confOut = new ConfigResponse()
            {
                opr = message.msg.opr,
                data = confData,
            };
            zallatraAutomation.SendJsonDataToServer(RPAUtils.Serialize(confOut), ZALLATRAAutomation.captureImageName, img.Length);
            // Stopping the tracker and removing the native hook run on a separate thread, so the
            // command is marked complete without waiting for them.
            Thread hookThread = new Thread(()=>
            {
                zallatraAutomation.mouseTracker.StopTracker();
                ZALLATRANativeDLL.CallUnHook();
            });
            hookThread.Start();
            zallatraAutomation.StopHighlightAndRestoreBrowserClient();
            rpaCommand.status = RunCommandStatus.completed;
            this.rpaCommand.CompleteCommand(ErrorCode.none);
        }

        public void AddOutputVariable(RunTaskData runTaskData)
        {
            string methodName = className + ".AddOutputVariable";
            logger.Entry(methodName);

            string outputVariableName = runTaskData.outputVariableName;
            if (outputVariableName == null)
                return;

            IOutputUserData outputUserData = this.outputUserData;
            if (outputUserData == null)
                return;

            // The serialize-then-deserialize round trip turns the output object into a dictionary
            // keyed by its JSON property names, the form rpaCommand stores for output variables.
            Dictionary<string, object> data = RPAUtils.Deserialize<Dictionary<string, object>>(RPAUtils.Serialize(outputUserData));
            if (data != null)
                rpaCommand.AddOutputVariable(outputVariableName, data);
        }

        /// <summary>
        /// Applies only when the root window config's app_path is a key in childAppRunTaskDataDict.
        /// It polls every 200 ms for processes named after the executable without extension, so
        /// C:\Apps\notepad.exe gives notepad. It keeps polling while IsTimeDiffNotGreaterThan
        /// allows against wait_for_el, and takes the first process that has a main window and whose
        /// root element matches the config.
        /// </summary>
        public void PerformChildAppOpenProcess()
        {
            ZALLATRAAutomation zallatraAutomation = ZALLATRAAutomation.GetInstance(); 
            ZALLATRAAutomationBase automation = new ZRPAUIA3Automation();

            WindowsConfig windowsConfig = runTaskData.rpa_config.win_config?.root_config;

            if (windowsConfig?.app_path != null && rpaCommand.childAppRunTaskDataDict.ContainsKey(windowsConfig.app_path))
            {
                uint timeNow = NativeUtils.GetTickCount();
                string processName = Path.GetFileNameWithoutExtension(windowsConfig.app_path);

                // wait_for_el is parsed as uint here, so a negative value that passes the int
                // check in ValidateCommonUserDataFormat still throws at this point.
                while (ExtensionClass.IsTimeDiffNotGreaterThan(timeNow, uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el)))
                {
                    Process[] processes = Process.GetProcessesByName(processName);

                    if (processes.Length != 0)
                    {
                        foreach (var process in processes)
                        {
                            if (process.MainWindowHandle != IntPtr.Zero && automation.GetRootElementForElement(process.Id, windowsConfig))
                            {
                                AppDetails appDetails = new AppDetails() { appIdOrAppPath = windowsConfig.app_path };

                                zallatraAutomation.AddAppInRunningAppDict(appDetails, process);
                                // On a match, the child task's win_user_data gets the process id,
                                // its output variable is updated with the new values, and the
                                // entry is removed so the same application is not waited for
                                // again. If time runs out, nothing changes.
                                RunTaskData childAppRunTaskData = rpaCommand.childAppRunTaskDataDict[windowsConfig.app_path];
                                childAppRunTaskData.rpa_config.win_user_data.process_id = process.Id.ToString();

                                Dictionary<string, object> data = RPAUtils.Deserialize<Dictionary<string, object>>(RPAUtils.Serialize(childAppRunTaskData.rpa_config.win_user_data));
                                if (data != null)
                                      rpaCommand.ModifyOutputVariable(childAppRunTaskData.outputVariableName, data);

                                rpaCommand.childAppRunTaskDataDict.Remove(windowsConfig.app_path);
                                return;
                            }
                        }
                    }
                    Thread.Sleep(200);
                }
            }
        }
    }
}
