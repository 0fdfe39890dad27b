using OpenQA.Selenium;
using Newtonsoft.Json;
using System;
using System.Windows.Automation;

namespace ZALLATRA.WebAutomation
{
    /// <summary>
    /// Task that reads the text of one located element and stores it as an output variable.
    /// </summary>
    class GetText : WebAutomationTask
    {
        /// <summary>
        /// Class Name
        /// </summary>
        private readonly string className = "GetText";

        /// <summary>
        /// Enable or disable checking element is displayed property in element (default enabled)
        /// </summary>
        public override bool checkAndThrowErrorForWebElementDisplayed => false;

        /// <summary>
        /// Enable or disable checking element is disabled property in element (default enabled)
        /// </summary>
        public override bool checkAndThrowErrorForWebElementDisabled => false;

        /// <summary>
        /// Run method for GetText
        /// </summary>
        /// <exception cref="ElementNotAvailableException"/>
        public override void Run()
        {
            string logStrPrefix = className + ".Run";
            logger.Entry(logStrPrefix);

            string textVal = "";

            // On Demand AutoRetry: We can re-try by re-trying GetItem with new parameters
            uint startTimeCount = NativeUtils.GetTickCount();
            while (true)
            {
                // FindElement runs again on each retry so a stale element reference is replaced by
                // a fresh lookup.
                webElement = FindElement(uint.Parse(rpaConfig.c_user_data.wait_for_el));
                if (webElement == null)
                {
                    throw new ElementNotAvailableException("Element not found");
                }

                try
                {
                    textVal = GetTextFromWeb(webElement);
                }
                catch (Exception e)
                {
                    logger.Exception(logStrPrefix, e);
                    // Only not-interactable and stale elements are retried, with a 100 ms pause,
                    // until wait_for_el has elapsed; any other error is rethrown at once.
                    if (e is OpenQA.Selenium.ElementNotInteractableException || e is OpenQA.Selenium.StaleElementReferenceException)
                    {
                        System.Threading.Thread.Sleep(100);
                        if (ExtensionClass.IsTimeDiffNotGreaterThan(startTimeCount, uint.Parse(rpaConfig.c_user_data.wait_for_el)))
                        {
                            continue;
                        }
                    }
                    throw e;

                }
                break;
            }

            runTaskData.rpa_config.web_user_data.get_text_value = textVal;
            // The locators are cleared and dropped so they are not carried into the output
            // variable.
            runTaskData.rpa_config.web_user_data.locators_list.Clear();
            runTaskData.rpa_config.web_user_data.locators_list = null;

            AddOutputVariable(runTaskData);
        }

        /// <summary>
        /// ValidateRunServerContract for server response
        /// </summary>
        public override void ValidateRunServerContract()
        {
            string logStrPrefix = className + ".ValidateRunServerContract";
            logger.Entry(logStrPrefix);
            if (runTaskData?.rpa_config?.web_user_data?.locators_list == null || rpaConfig?.c_user_data?.wait_for_el == null)
            {
                throw new InvalidServerContractException("Invalid Server Contract");
            }
        }
    }
}
