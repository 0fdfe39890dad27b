using System;
using System.Diagnostics;

namespace ZALLATRA
{
    /// <summary>
    /// Closes a Windows application that an earlier openApp step of the run started.
    /// </summary>
    internal class CloseApplication : ElementStepTask
    {
        readonly string className = "CloseApplication";

        public override void ValidateRunServerContract()
        {
            string thisMethod = className + ".ValidateRunServerContract";
            logger.Entry(thisMethod);
            CommonServerContractValidation();
        }

        /// <summary>
        /// An app no openApp of this run started is openAppNotFound; one that has exited is
        /// applicationClosed. Else its main window is asked to close, and the process is ended
        /// when it is still there after wait_for_el.
        /// </summary>
        public override void Run()
        {
            string thisMethod = className + ".Run";
            logger.Entry(thisMethod);
            WindowsConfig window = runTaskData.rpa_config.win_config;
            string key = ExtensionClass.IsNullOrEmpty(window.app_id) ? window.app_path : window.app_id;
            AppInfo appInfo;
            if (!zallatraAutomation.GetProcessInfoFromRunningAppDict(new AppDetails() { appIdOrAppPath = key }, out appInfo))
            {
                throw new OpenAppNotFoundException(ErrorMsgs.APP_NOT_CLOSED);
            }
            Process process = appInfo.process;
            if (process.HasExited)
            {
                throw new ApplicationClosedException(ErrorMsgs.APP_CLOSED);
            }
            process.CloseMainWindow();
            if (!process.WaitForExit((int)uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el)))
            {
                logger.Info(thisMethod, "The app did not close in time; its process is ended.");
                process.Kill();
            }
            rpaCommand.rootElementDict.Remove(key);
            rpaCommand.multiRootElementDict.Remove(key);
        }
    }
}
