/*
 * Brings a located checkbox to the requested state: checked, unchecked or toggled, clicking it
 * only when its Selected state calls for a change. Each attempt re-finds the element.
 * Not-interactable or stale-element errors are retried every 100 ms until the wait_for_el window,
 * measured from the start of Run, runs out, and any other error is rethrown.
 */
using System;

namespace ZALLATRA.WebAutomation
{
    class SetCheckbox : WebAutomationTask
    {
        readonly string className = typeof(SetCheckbox).Name;
        public override bool checkAndThrowErrorForWebElementDisabled => true;
        public override bool checkAndThrowErrorForWebElementDisplayed => false;

        public override void Run()
        {
            string methodName = className + "." + nameof(Run);
            logger.Entry(methodName);

            // ticks is taken once, so all retries share one time budget instead of each getting a
            // fresh wait.
            uint ticks = NativeUtils.GetTickCount();
            while (true)
            {
                webElement = FindElement(UInt32.Parse(rpaConfig.c_user_data.wait_for_el));
                if (webElement == null)
                {
                    throw new System.Windows.Automation.ElementNotAvailableException("Element not found");
                }
                var data = webUserData;
                try
                {
                    // "toggle" clicks whatever the state. "check" and "uncheck" click only when
                    // needed, so a box already in the right state gets no click. Any other action
                    // value makes Run finish without clicking.
                    if (data.cbox_action == "toggle")
                    {
                        SingleClick(webElement);
                    }
                    else
                    {
                        if (!webElement.Selected && data.cbox_action == "check")
                        {

                            SingleClick(webElement);
                        }
                        else if (webElement.Selected && data.cbox_action == "uncheck")
                        {
                            SingleClick(webElement);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ex is OpenQA.Selenium.ElementNotInteractableException || ex is OpenQA.Selenium.StaleElementReferenceException)
                    {
                        System.Threading.Thread.Sleep(100);
                        if (ExtensionClass.IsTimeDiffNotGreaterThan(ticks, UInt32.Parse(rpaConfig.c_user_data.wait_for_el)))
                        {
                            continue;
                        }
                        else
                        {
                            throw ex;
                        }
                    }
                    else
                    {
                        throw ex;
                    }
                }

                // Reached only after an attempt completes without an exception.
                break;
            }
        }
        public override void ValidateRunServerContract()
        {
            string methodName = className + "." + nameof(ValidateRunServerContract);
            logger.Entry(methodName);

            if (runTaskData?.rpa_config?.web_user_data?.locators_list == null ||
                rpaConfig?.c_user_data?.wait_for_el == null ||
                webUserData.cbox_action == null)
            {
                throw new InvalidServerContractException("Invalid Server Contract");
            }
        }
    }
}
