using System;
using System.Windows.Automation;

namespace ZALLATRA
{
    /// <summary>
    /// Reports in win_user_data.element_exists whether a control of a Windows application appears
    /// within wait_for_el. The desktop step of the map key checkExists; the web one is
    /// ZALLATRA.WebAutomation.CheckIfElementExists.
    /// </summary>
    internal class CheckIfElementExists : ElementStepTask
    {
        readonly string className = "CheckIfElementExists";

        public override void ValidateRunServerContract()
        {
            string thisMethod = className + ".ValidateRunServerContract";
            logger.Entry(thisMethod);
            CommonServerContractValidation();
        }

        /// <summary>
        /// Never fails for a missing control: element_exists is "true" when it appears within
        /// wait_for_el, else "false" (at once for an app this run has not opened).
        /// </summary>
        public override void Run()
        {
            string thisMethod = className + ".Run";
            logger.Entry(thisMethod);
            WindowsConfig window = runTaskData.rpa_config.win_config;
            string key = ExtensionClass.IsNullOrEmpty(window.app_id) ? window.app_path : window.app_id;
            int processId;
            zallatraAutomation.GetProcessIdFromRunningAppDict(key, out processId);
            bool exists = false;
            if (processId != -1)
            {
                try
                {
                    exists = FindConfiguredElement(false).IsElementAvailable();
                }
                catch (ElementNotAvailableException ex)
                {
                    logger.Exception(thisMethod, ex);
                }
            }
            runTaskData.rpa_config.win_user_data = new UserData() { element_exists = exists ? "true" : "false" };
            AddOutputVariable(runTaskData);
        }
    }
}
