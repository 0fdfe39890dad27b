using OpenQA.Selenium;
using Newtonsoft.Json;
using System;
using System.Windows.Automation;
using System.Management;
using ZALLATRA;

namespace ZALLATRA.WebAutomation
{
    /// <summary>
    /// Task that reloads the current page.
    /// </summary>
    class Refresh : WebAutomationTask
    {
        /// <summary>
        /// Class Name
        /// </summary>
        private readonly string className = "Refresh";

        /// <summary>
        /// Enable or disable checking element is disabled property in element (default enabled)
        /// </summary>
        public override bool checkAndThrowErrorForWebElementDisabled => false;

        /// <summary>
        /// Enable or disable checking element is displayable property in element (default enabled)
        /// </summary>
        public override bool checkAndThrowErrorForWebElementDisplayed => false;

        /// <summary>
        /// Run method for Refresh, reloads the current page
        /// </summary>
        public override void Run()
        {
            try
            {
                // With no driver the null-conditional makes this a no-op.
                GetWebDriver()?.Navigate().Refresh();
            }
            catch (Exception ex)
            {
                // Only lost-session and lost-window errors are reported, as
                // OpenURLTaskNotConfiguredException; every other exception is swallowed and the
                // task counts as done.
                if (ex.Message.Contains("invalid session id") ||
                    ex.Message.Contains("An error occurred while sending the request") ||
                    ex.Message.Contains("no such window") ||
                    ex.Message.Contains("Tried to run command without establishing a connection") ||
                    ex is OpenURLTaskNotConfiguredException)
                {
                    throw new OpenURLTaskNotConfiguredException(ex.Message);
                }
            }
        }

        public override void ValidateRunServerContract()
        {
            string logStrPrefix = className + ".ValidateRunServerContract";
            logger.Entry(logStrPrefix);
        }
    }
}
