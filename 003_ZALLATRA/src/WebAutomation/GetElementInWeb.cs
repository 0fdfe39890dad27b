/*
 * Searches the current page for elements whose own text matches a configured string exactly, by
 * containment or by prefix, and records a full XPath for each match as this task's output. Run
 * polls the WebDriver in a loop until at least one element matches or the configured wait time has
 * passed. Each distinct exception message is logged once. On success Run stores the selectors list
 * in the run data, clears the search request and hands the data to AddOutputVariable.
 * ToXPathLiteral quotes the search text so it can be placed inside the XPath expressions, and
 * ValidateRunServerContract checks the fields that Run reads.
 */
using OpenQA.Selenium;
using Newtonsoft.Json;
using System;
using System.Windows.Automation;
using System.Collections.Generic;
using ZALLATRA;
using System.Linq;

namespace ZALLATRA.WebAutomation
{
    class GetElementInWeb : WebAutomationTask
    {

        /// <summary>
        /// Class Name
        /// </summary>
        private readonly string className = "GetElementInWeb";

        /// <summary>
        /// Enable or disable checking element is disabled property in element (default enabled)
        /// </summary>
        public override bool checkAndThrowErrorForWebElementDisabled => false;

        /// <summary>
        /// Enable or disable checking element is displayed property in element (default enabled)
        /// </summary>
        public override bool checkAndThrowErrorForWebElementDisplayed => false;

        /// <summary>
        /// Run method for GetElementInWeb
        /// </summary>
        /// <exception cref="ElementNotAvailableException"/>
        public override void Run()
        {
            string logStrPrefix = className + ".Run";
            logger.Entry(logStrPrefix);
            // Elapsed time is taken as an unsigned difference from this tick, and that difference
            // is compared with wait_for_el on every failure path.
            uint startTimeCount = NativeUtils.GetTickCount();
            // Stays null until the first failure, then collects exception messages so that a
            // message repeated across retries is logged only once.
            List<string> loggedExceptions = null;
            // Parsed once before the loop, so a non-numeric wait value throws a FormatException
            // before any search runs.
            uint wait_for_el = uint.Parse(rpaConfig.c_user_data.wait_for_el);
            OpenQA.Selenium.WebDriver wd = GetWebDriver();
            while (true)
            {
                // The search text and type are read again on every pass, and ReplaceText is
                // applied to the text each time.
                string searchTxt = rpaCommand.ReplaceText(runTaskData.rpa_config.web_user_data.web_get_element.search_txt);
                int searchType = runTaskData.rpa_config.web_user_data.web_get_element.search_type;

                List<IWebElement> webElements = new List<IWebElement>();
                List<Dictionary<string, string>> selectorsList = new List<Dictionary<string, string>>();
                try
                {
                    // A search type other than 0, 1 or 2 leaves the list empty, so the loop keeps
                    // polling until the wait runs out and then throws "Element not found".
                    switch (searchType)
                    {
                        case 0: //Exactly match
                            // The predicate holds when any direct text node equals the literal.
                            // For example, "Save" matches <button>Save</button> but not <b>Save
                            // all</b>.
                            webElements = wd.FindElements(By.XPath("//*[text()=" + ToXPathLiteral(searchTxt) + "]")).ToList();
                            break;
                        case 1: //Contains
                            webElements = wd.FindElements(By.XPath("//*[contains(text()," + ToXPathLiteral(searchTxt) + ")]")).ToList();
                            break;
                        case 2: //Starts With
                            webElements = wd.FindElements(By.XPath("//*[starts-with(text()," + ToXPathLiteral(searchTxt) + ")]")).ToList();
                            break;
                    }
                    uint currentTicks = NativeUtils.GetTickCount();
                    // Before the timeout an empty result is not an error. The selectors list stays
                    // empty, so there is no break and the loop searches again at once with no
                    // sleep.
                    if (webElements.Count == 0 && (currentTicks - startTimeCount) > wait_for_el)
                    {
                        // This throw lands in the catch below, which logs it and then rethrows it
                        // because the wait has already been exceeded.
                        throw new ElementNotAvailableException("Element not found");
                    }

                    foreach (var element in webElements)
                    {
                        Dictionary<string, string> dict = new Dictionary<string, string>
                        {
                            { "full_xpath", GetXPath(element) }
                        };
                        selectorsList.Add(dict);
                    }

                    if (selectorsList.Count > 0)
                    {
                        // web_get_element is set to null after the selectors are stored, so the
                        // search request is not part of the data passed to AddOutputVariable.
                        runTaskData.rpa_config.web_user_data.selectors_list = selectorsList;
                        runTaskData.rpa_config.web_user_data.web_get_element = null;
                        AddOutputVariable(runTaskData);
                        break;
                    }

                }
                catch (Exception ex)
                {
                    if (loggedExceptions == null)
                    {
                        loggedExceptions = new List<string> { ex.Message };
                        logger.Exception(logStrPrefix, ex);
                    }
                    else
                    {
                        // Messages are compared as plain strings, so two exceptions with the same
                        // text are logged only once even if their types differ.
                        if (!loggedExceptions.Contains(ex.Message))
                        {
                            loggedExceptions.Add(ex.Message);
                            logger.Exception(logStrPrefix, ex);
                        }
                    }

                    // Below the wait limit the exception is swallowed and the loop searches again.
                    if ((NativeUtils.GetTickCount() - startTimeCount) > wait_for_el)
                    {
                        throw ex;
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Builds an XPath string literal that is safe for any text, including quotes
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            // A null value becomes "''" because string concatenation treats null as empty, so the
            // search becomes a match against the empty string.
            if (value == null || !value.Contains("'"))
            {
                return "'" + value + "'";
            }
            // Text that has a single quote but no double quote is wrapped in double quotes, for
            // example It's becomes "It's".
            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }
            // Text with both quote kinds is split at each single quote. For example, a'b"c becomes
            // concat('a',"'",'b"c').
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        public override void ValidateRunServerContract()
        {
            string logStrPrefix = className + ".ValidateRunServerContract";
            logger.Entry(logStrPrefix);

            // Run reads search_txt, search_type and wait_for_el without further checks, so these
            // must be present before it is called.
            if (runTaskData?.rpa_config?.web_user_data?.web_get_element?.search_txt == null || 
                runTaskData?.rpa_config?.web_user_data?.web_get_element == null || 
                runTaskData?.rpa_config?.web_user_data?.web_get_element?.search_type == null || 
                rpaConfig.c_user_data.wait_for_el == null)
            {
                throw new InvalidServerContractException("Invalid Server Contract");
            }
        }
    }
}
