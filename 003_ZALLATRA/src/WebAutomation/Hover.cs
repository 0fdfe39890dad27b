using OpenQA.Selenium;
using OpenQA.Selenium.Interactions;
using Newtonsoft.Json;
using System;
using System.Windows.Automation;

namespace ZALLATRA.WebAutomation
{
    /// <summary>
    /// Task that moves the mouse pointer over a located element.
    /// </summary>
    class Hover : WebAutomationTask
    {
        /// <summary>
        /// Class Name
        /// </summary>
        private readonly string className = "Hover";

        /// <summary>
        /// Enable or disable checking element is displayed property in element (default enabled)
        /// </summary>
        public override bool checkAndThrowErrorForWebElementDisplayed => false;

        /// <summary>
        /// Enable or disable checking element is disabled property in element (default enabled)
        /// </summary>
        public override bool checkAndThrowErrorForWebElementDisabled => false;

        /// <summary>
        /// Run method for Hover
        /// </summary>
        /// <exception cref="ElementNotAvailableException"></exception>
        public override void Run()
        {
            string logStrPrefix = className + ".Run";
            logger.Entry(logStrPrefix);

            // The Actions builder is created once and reused across retries; only the target
            // element is looked up again.
            Actions link = new Actions(GetWebDriver());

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
                    link.MoveToElement(webElement).Perform();
                }
                catch (Exception e)
                {
                    logger.Exception(logStrPrefix, e);
                    // Only not-interactable and stale elements are retried, with a 100 ms pause,
                    // until wait_for_el has elapsed.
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
