using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ZALLATRA
{
    /// <summary>
    /// Starts a Windows application, by executable path or by packaged app id, and reports the
    /// id of its process in win_user_data.process_id. Recording records one before the first step on
    /// an app that is not yet recorded.
    /// </summary>
    internal class OpenApplication : ElementStepTask
    {
        readonly string className = "OpenApplication";

        public override void ValidateRunServerContract()
        {
            string thisMethod = className + ".ValidateRunServerContract";
            logger.Entry(thisMethod);
            CommonServerContractValidation();
        }

        /// <summary>
        /// The openApp step recording puts before the first step on an app (called from
        /// PreConfig, so it does not go through it): the app in front with the args and child flag
        /// of its app_list entry.
        /// </summary>
        public override bool Record(ref object recOut, object recIn = null)
        {
            string thisMethod = className + ".Record";
            logger.Entry(thisMethod);
            string appIdOrPath = rpaCommand.appIdOrAppPath;
            if (appIdOrPath == null)
            {
                return false;
            }
            bool isAppId = appIdOrPath.Contains("!");
            AppDetails app = rpaCommand.recordData?.app_list?.FirstOrDefault(entry => entry.appIdOrAppPath == appIdOrPath);
            data = new RecordTaskData()
            {
                win_config = new WindowsConfig() { app_id = isAppId ? appIdOrPath : null, app_path = isAppId ? null : appIdOrPath },
                win_user_data = new UserData() { args = app?.args, is_child_app = app?.is_child_app ?? false }
            };
            return true;
        }

        /// <summary>
        /// Starts the app (app_id through the shell's activation, else app_path with args), keeps
        /// it among the run's apps and its main window as the root of later steps, and reports
        /// its process_id. A child app (one another app starts) is only noted: the first step on
        /// it finds its window (PerformChildAppOpenProcess). An app that cannot be started is
        /// applicationNotFound.
        /// </summary>
        public override void Run()
        {
            string thisMethod = className + ".Run";
            logger.Entry(thisMethod);
            ht = NativeUtils.GetTickCount();
            WindowsConfig window = runTaskData.rpa_config.win_config;
            UserData userData = runTaskData.rpa_config.win_user_data ?? new UserData();
            runTaskData.rpa_config.win_user_data = userData;
            string key = ExtensionClass.IsNullOrEmpty(window.app_id) ? window.app_path : window.app_id;
            if (userData.is_child_app && window.app_path != null)
            {
                rpaCommand.childAppRunTaskDataDict[window.app_path] = runTaskData;
                AddOutputVariable(runTaskData);
                return;
            }
            AppDetails appDetails = new AppDetails() { appIdOrAppPath = rpaCommand.ReplaceText(key, 1), args = rpaCommand.ReplaceText(userData.args, 1) };
            Process process;
            if (ExtensionClass.IsNonNullNonEmpty(window.app_id))
            {
                int processId = RPAUtils.StartAppFromAppId(appDetails);
                if (processId == 0)
                {
                    throw new Win32Exception(2, ErrorMsgs.APP_NOT_FOUND);
                }
                process = Process.GetProcessById(processId);
            }
            else
            {
                // A full path that is not there fails here, wherever the shell would look.
                if (appDetails.appIdOrAppPath == null || (Path.IsPathRooted(appDetails.appIdOrAppPath) && !File.Exists(appDetails.appIdOrAppPath)))
                {
                    throw new Win32Exception(2, ErrorMsgs.APP_NOT_FOUND);
                }
                process = Process.Start(new ProcessStartInfo(appDetails.appIdOrAppPath, appDetails.args ?? "") { UseShellExecute = true });
                if (process == null)
                {
                    throw new Win32Exception(2, ErrorMsgs.APP_NOT_FOUND);
                }
            }
            zallatraAutomation.AddAppInRunningAppDict(new AppDetails() { appIdOrAppPath = key, args = appDetails.args }, process);
            ZALLATRAAutomationBase root = new ZRPAUIA3Automation();
            root.GetAppRootElement(process.Id, window.root_win_par, ht, uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el), appDetails.appIdOrAppPath);
            CheckElementValidation(root, runTaskData.type);
            rpaCommand.rootElementDict[key] = root;
            userData.process_id = process.Id.ToString();
            AddOutputVariable(runTaskData);
        }
    }
}
