/*
 * Chooses an option in an HTML select element by 1-based index or by option value, or clears all
 * selections. Run locates the element with FindElement and wraps it in Selenium's SelectElement.
 * Stale-element and not-interactable errors are retried every 100 ms within wait_for_el, and a
 * missing option becomes ItemNotFoundException. The loggerFlag field counts ReplaceText calls
 * during one Run and is passed to them as isParamRequired.
 */
using OpenQA.Selenium;
using Newtonsoft.Json;
using System;
using System.Windows.Automation;
using Path = System.IO.Path;

namespace ZALLATRA.WebAutomation
{
    class SelectItem : WebAutomationTask
    {
        /// <summary>
        /// Class Name
        /// </summary>
        private readonly string className = "SelectItem";
        /// <summary>
        /// Set to 1 at the start of each Run and incremented after each ReplaceText, so a retried
        /// attempt passes a higher value than the first attempt.
        /// </summary>
        int loggerFlag = 1;

        /// <summary>
        /// Enable or disable checking element is disabled property in element (default enabled)
        /// </summary>
        public override bool checkAndThrowErrorForWebElementDisabled => true;

        /// <summary>
        /// Enable or disable checking element is displayed property in element (default enabled)
        /// </summary>
        public override bool checkAndThrowErrorForWebElementDisplayed => true;

        /// <summary>
        /// Run method for SelectItem
        /// </summary>
        /// <exception cref="ElementNotAvailableException"/>
        public override void Run()
        {
            string logStrPrefix = className + ".Run";
            logger.Entry(logStrPrefix);

            // On Demand AutoRetry: We can re-try by re-trying GetItem with new parameters
            uint startTimeCount = NativeUtils.GetTickCount();
            loggerFlag = 1;
            while (true)
            {
                // The element is located again on every pass, so a retry after a stale reference
                // works on a fresh element.
                webElement = FindElement(uint.Parse(rpaConfig.c_user_data.wait_for_el));
                if (webElement == null)
                {
                    throw new ElementNotAvailableException("Element not found");
                }

                WebUserData webUserD = webUserData;

                try
                {
                    // The constructor throws if the element is not a select tag. That error is not
                    // a retry type, so it is rethrown.
                    OpenQA.Selenium.Support.UI.SelectElement se = new OpenQA.Selenium.Support.UI.SelectElement(webElement);
                    if (webUserD.select_action == "index")
                    {
                        string value = rpaCommand.ReplaceText(webUserD.selected_idx, isParamRequired: loggerFlag);
                        loggerFlag++;

                        // A value that does not parse leaves idx at 0, which falls into the
                        // "Cannot locate option" branch below, as do zero and negative numbers.
                        int.TryParse(value, out int idx);
                        if (idx > 0)
                        {
                            //because device excpeting 0 or above 0 value and we recieve page one as 1 and second page as 2 value need to minus -1(or) subtract 1 value
                            --idx;
                            // The 1-based input is turned into Selenium's 0-based index. For
                            // example, "3" selects the third option, index 2.
                            se.SelectByIndex(idx);
                        }
                        else
                        {
                            throw new ItemNotFoundException("Cannot locate option with value");
                        }

                    }
                    else if (webUserD.select_action == "value")
                    {
                        // An empty or missing selected_item is rejected before ReplaceText, so
                        // loggerFlag is not incremented.
                        if (ExtensionClass.IsNullOrEmpty(webUserD.selected_item))
                        {
                            throw new ItemNotFoundException("Cannot locate option with value");
                        }
                        string value = rpaCommand.ReplaceText(webUserD.selected_item, isParamRequired: loggerFlag);
                        loggerFlag++;

                        // The option is matched by its value attribute, not its visible text. A
                        // value with no match raises NoSuchElementException, which is mapped
                        // below.
                        se.SelectByValue(value);
                    }
                    else if (webUserD.select_action == "clear")
                    {
                        // Any select_action other than "index", "value" or "clear" leaves the
                        // selection unchanged and ends the loop.
                        se.DeselectAll();
                    }

                }
                catch (Exception e)
                {
                    logger.Exception(logStrPrefix, e);
                    if (e is OpenQA.Selenium.ElementNotInteractableException || e is OpenQA.Selenium.StaleElementReferenceException)
                    {
                        System.Threading.Thread.Sleep(100);
                        if (ExtensionClass.IsTimeDiffNotGreaterThan(startTimeCount, uint.Parse(rpaConfig.c_user_data.wait_for_el)))
                        {
                            continue;
                        }
                    }
                    else if (e is OpenQA.Selenium.NoSuchElementException)
                    {
                        // A missing option becomes ItemNotFoundException with the same message as
                        // the index and empty-value cases.
                        throw new ItemNotFoundException("Cannot locate option with value");
                    }
                    throw e;                   
                }
                break;
            }
        }

        /// <summary>
        /// ValidateRunServerContract for server response
        /// </summary>
        /// <exception cref="InvalidServerContractException"/>
        public override void ValidateRunServerContract()
        {
            string logStrPrefix = className + ".ValidateRunServerContract";
            logger.Entry(logStrPrefix);

            if (runTaskData?.rpa_config?.web_user_data?.locators_list == null ||
                rpaConfig?.c_user_data?.wait_for_el == null ||
                webUserData.select_action == null)
            {
                throw new InvalidServerContractException("Invalid Server Contract");
            }

            // Each action must carry its own argument: "value" needs selected_item and "index"
            // needs selected_idx. "clear" needs neither.
            if ((webUserData.select_action == "value" && webUserData.selected_item == null) ||
                (webUserData.select_action == "index" && webUserData.selected_idx == null))
            {
                throw new InvalidServerContractException("Invalid Server Contract");
            }
        }
    }
}
