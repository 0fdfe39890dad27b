/*
 * Selects a located radio button with one click, re-finding the element on each attempt.
 * Not-interactable and stale-element errors are retried every 100 ms until the wait_for_el window
 * from the start of Run closes, and other errors are rethrown.
 */
using System;

namespace ZALLATRA.WebAutomation
{
    class SetRadioButton : WebAutomationTask
    {
        readonly string className = typeof(SetRadioButton).Name;
        public override bool checkAndThrowErrorForWebElementDisabled => true;
        public override bool checkAndThrowErrorForWebElementDisplayed => false;

        public override void Run()
        {
            string methodName = className + "." + nameof(Run);
            logger.Entry(methodName);

            uint ticks = NativeUtils.GetTickCount();
            while (true)
            {
                webElement = FindElement(UInt32.Parse(rpaConfig.c_user_data.wait_for_el));
                if (webElement == null)
                {
                    throw new System.Windows.Automation.ElementNotAvailableException("Element not found");
                }
                try
                {
                    // The click happens even when the button is already selected; unlike
                    // SetCheckbox, no state is checked first.
                    SingleClick(webElement);
                }
                catch (Exception ex)
                {
                    // Every failure is logged, including ones that are then retried, so a slow
                    // page can log several exceptions for one successful run.
                    logger.Exception(methodName, ex);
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

                break;
            }
        }
        public override void ValidateRunServerContract()
        {
            string methodName = className + "." + nameof(ValidateRunServerContract);
            logger.Entry(methodName);

            // Only the locators and the wait value are required, since Run reads no other user
            // data.
            if (runTaskData?.rpa_config?.web_user_data?.locators_list == null ||
                rpaConfig?.c_user_data?.wait_for_el == null
                )
            {
                throw new InvalidServerContractException("Invalid Server Contract");
            }
        }
    }
}
