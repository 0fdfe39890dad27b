/*
 * Enters text into a located field with Selenium SendKeys, optionally clearing the field first,
 * then records the entered text as task output. Each attempt re-finds the element and resolves the
 * text again through ReplaceText. Not-interactable and stale errors are retried until the
 * wait_for_el window from the start of Run closes. After success, the run data is trimmed and
 * passed to AddOutputVariable.
 */
using System;
using System.Windows;

namespace ZALLATRA.WebAutomation
{
    class SetText : WebAutomationTask
    {
        readonly string className = typeof(SetText).Name;
        /// <summary>
        /// loggerFlag is passed to ReplaceText and grows by one per attempt. Run resets it to 1, so
        /// a reused instance starts again at 1.
        /// </summary>
        private int loggerFlag = 1;
        public override bool checkAndThrowErrorForWebElementDisabled => true;
        public override bool checkAndThrowErrorForWebElementDisplayed => true;

        public override void Run()
        {
            string methodName = className + "." + nameof(Run);
            logger.Entry(methodName);


            uint ticks = NativeUtils.GetTickCount();
            loggerFlag = 1;
            while (true)
            {
                webElement = FindElement(UInt32.Parse(rpaConfig.c_user_data.wait_for_el));
                if (webElement == null)
                {
                    throw new System.Windows.Automation.ElementNotAvailableException("Element not found");
                }
                var data = webUserData;
                string text = rpaCommand.ReplaceText(data.set_text_value, loggerFlag);
                loggerFlag++;

                try
                {
                    // "0" clears the field first, and any other integer keeps the content and
                    // appends to it. A non-integer throws FormatException, which is not retried.
                    if (Int32.Parse(data.non_empty_field_behaviour) == 0)
                    {
                        webElement.Clear();
                    }
                    webElement.SendKeys(text);

                    // If the value attribute is null or empty after typing, the text is assigned
                    // by script, so the field holds it even where the keystrokes left no value.
                    string textStatus = webElement.GetAttribute("value");
                    if (textStatus == null || textStatus.Length == 0)
                    {
                        ((OpenQA.Selenium.IJavaScriptExecutor)GetWebDriver()).ExecuteScript("arguments[0].value = arguments[1];", new object[] { webElement, text });
                    }

                    // The resolved text replaces the template, and the locator list and field
                    // behaviour are removed before the data goes to AddOutputVariable. Because
                    // locators_list is left null, ValidateRunServerContract would reject this same
                    // runTaskData afterwards.
                    runTaskData.rpa_config.web_user_data.set_text_value = text;
                    runTaskData.rpa_config.web_user_data.locators_list.Clear();
                    runTaskData.rpa_config.web_user_data.locators_list = null;
                    runTaskData.rpa_config.web_user_data.non_empty_field_behaviour = null;
                    AddOutputVariable(runTaskData);
                }
                catch (Exception ex)
                {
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

            if (runTaskData?.rpa_config?.web_user_data?.locators_list == null ||
                rpaConfig?.c_user_data?.wait_for_el == null ||
                webUserData.set_text_value == null ||
                webUserData.non_empty_field_behaviour == null
                )
            {
                throw new InvalidServerContractException("Invalid Server Contract");
            }
        }
    }
}
