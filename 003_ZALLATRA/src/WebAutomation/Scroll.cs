/*
 * Scrolls the page, either to bring a located element into view or by a pixel offset along one
 * axis, as chosen by scroll_type. Run repeats the attempt every 100 ms when Selenium reports the
 * element as stale or not interactable, until wait_for_el has passed since the start. Any other
 * exception, and any failure after the wait, is rethrown. ValidateRunServerContract checks that
 * the fields needed by the chosen scroll type are present.
 */
using OpenQA.Selenium;
using Newtonsoft.Json;
using System;
using System.Windows.Automation;

namespace ZALLATRA.WebAutomation
{
    class Scroll : WebAutomationTask
    {

        /// <summary>
        /// Class Name
        /// </summary>
        private readonly string className = "Scroll";

        /// <summary>
        /// Enable or disable checking element is disabled property in element (default enabled)
        /// </summary>
        public override bool checkAndThrowErrorForWebElementDisabled => false;

        /// <summary>
        /// Enable or disable checking element is displayed property in element (default enabled)
        /// </summary>
        public override bool checkAndThrowErrorForWebElementDisplayed => false;

        /// <summary>
        /// Run method for Scroll
        /// </summary>
        /// <exception cref="ElementNotAvailableException"></exception>
        public override void Run()
        {
            string logStrPrefix = className + ".Run";
            logger.Entry(logStrPrefix);

            // The driver is fetched once and reused by every retry.
            OpenQA.Selenium.WebDriver wd = GetWebDriver();

            uint startTimeCount = NativeUtils.GetTickCount();
            while (true)
            {
                try
                {

                    // A scroll_type other than "locator" or "pixel" scrolls nothing, and the loop
                    // ends at the break.
                    if (webUserData.scroll_type == "locator")
                    {
                        webElement = FindElement(uint.Parse(rpaConfig.c_user_data.wait_for_el));
                        // This exception is thrown inside the try, but it is not a retry type, so
                        // the catch logs it and rethrows it.
                        if (webElement == null)
                        {
                            logger.Error(logStrPrefix, "Element not found", false);
                            throw new ElementNotAvailableException("Element not found");
                        }

                        ((IJavaScriptExecutor)wd).ExecuteScript("arguments[0].scrollIntoView(true);", webElement);
                    }
                    else if (webUserData.scroll_type == "pixel")
                    {
                        // The pixel text goes through ReplaceText and then int.Parse. Text that is
                        // not an integer throws a FormatException, which is rethrown and not
                        // retried.
                        string pixelValue = rpaCommand.ReplaceText(webUserData.pixels);

                        // Any scroll_dir other than "vertl" scrolls horizontally. For example,
                        // "vertl" with "300" runs window.scrollBy(0, 300), and a negative value
                        // scrolls up.
                        if (webUserData.scroll_dir == "vertl")
                        {
                            ((IJavaScriptExecutor)wd).ExecuteScript($"window.scrollBy(0, {(int.Parse(pixelValue))})");
                        }
                        else
                        {
                            ((IJavaScriptExecutor)wd).ExecuteScript($"window.scrollBy({(int.Parse(pixelValue))},0 )");
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Exception(logStrPrefix, e);
                    // Only stale-element and not-interactable errors are retried, after a 100 ms
                    // sleep, and only while the time since startTimeCount is within wait_for_el.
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

            if (rpaConfig?.c_user_data?.wait_for_el == null || webUserData.scroll_type == null)
            {
                throw new InvalidServerContractException("Invalid Server Contract");
            }

            // Pixel scrolling needs a direction and an amount. Any other scroll_type, including
            // "locator", needs the locators list instead.
            if (webUserData.scroll_type == "pixel")
            {
                if (webUserData.scroll_dir == null || webUserData.pixels == null)
                {
                    throw new InvalidServerContractException("Invalid Server Contract");
                }
            }
            else
            {
                if (runTaskData.rpa_config?.web_user_data?.locators_list == null)
                {
                    throw new InvalidServerContractException("Invalid Server Contract");
                }
            }
        }
    }
}
