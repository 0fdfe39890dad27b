/*
 * Reads whether a web element such as a checkbox is selected and returns that as the is_checked
 * output string. Run finds the element with the wait_for_el timeout and reads Selected.
 * Not-interactable and stale-element errors are retried every 100 ms until wait_for_el has passed
 * since the start; other errors, and these after that time, are rethrown. Before output,
 * locators_list is emptied and set to null.
 */
using System;
using System.Windows.Automation;

namespace ZALLATRA.WebAutomation
{
    class GetCheckboxState : WebAutomationTask
    {
        readonly string className = "GetCheckboxState";

        public override bool checkAndThrowErrorForWebElementDisabled
        {
            get { return false; }
        }

        public override bool checkAndThrowErrorForWebElementDisplayed
        {
            get { return false; }
        }

        public override void Run()
        {
            var methodName = className + ".Run";
            logger.Entry(methodName);

            uint startTick = NativeUtils.GetTickCount();
            while (true)
            {
                // A missing element ends the task with ElementNotAvailableException and is not
                // retried.
                webElement = FindElement(uint.Parse(rpaConfig.c_user_data.wait_for_el), null, true);
                if (webElement == null)
                {
                    throw (new ElementNotAvailableException("Element not found"));
                }
                try
                {
                    // Selected.ToString() stores "True" or "False".
                    runTaskData.rpa_config.web_user_data.is_checked = webElement.Selected.ToString();
                }
                catch (Exception e)
                {
                    logger.Exception(methodName, e);
                    if (e is OpenQA.Selenium.ElementNotInteractableException || e is OpenQA.Selenium.StaleElementReferenceException)
                    {
                        System.Threading.Thread.Sleep(100);
                        if (ExtensionClass.IsTimeDiffNotGreaterThan(startTick, uint.Parse(rpaConfig.c_user_data.wait_for_el)))
                            continue;
                    }
                    throw (e);
                }
                break;
            }
            // The output then carries no locators_list.
            runTaskData.rpa_config.web_user_data.locators_list.Clear();
            runTaskData.rpa_config.web_user_data.locators_list = null;
            AddOutputVariable(runTaskData);

        }

        public override void ValidateRunServerContract()
        {
            var methodName = className + ".ValidateRunServerContract";
            logger.Entry(methodName);
            // locators_list and wait_for_el are both required; Run uses one for output cleanup and
            // the other for every wait.
            if (runTaskData?.rpa_config?.web_user_data?.locators_list == null
                   || rpaConfig?.c_user_data?.wait_for_el == null)
            {
                throw new InvalidServerContractException("Invalid Server Contract");
            }
        }
    }
}
