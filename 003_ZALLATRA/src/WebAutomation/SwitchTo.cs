/*
 * Moves the driver's context to a browser tab or into an iframe, choosing the route from
 * switch_type and, for frames, from ifrm_select_type. Tabs are picked by a 1-based index into the
 * window handles. Frames are picked by 1-based index, by name or id, or by a located frame
 * element, and an index of "-1" returns to the top-level document. Each route retries its listed
 * recoverable errors every 100 ms until the wait_for_el window closes. An unrecognised type value
 * leaves the context unchanged.
 */
using OpenQA.Selenium;
using System;
using System.Windows.Automation;

namespace ZALLATRA.WebAutomation
{
    class SwitchTo : WebAutomationTask
    {
        readonly string className = typeof(SwitchTo).Name;
        public override bool checkAndThrowErrorForWebElementDisabled => false;
        public override bool checkAndThrowErrorForWebElementDisplayed => false;

        public override void Run()
        {
            string methodName = className + "." + nameof(Run);
            logger.Entry(methodName);
            // One tick count serves every route, so the retry budget is measured from the start of
            // Run.
            uint ticks = NativeUtils.GetTickCount();

            var config = webConfig;
            var driver = GetWebDriver();
            if (webUserData.switch_type == "tab")
            {
                // The index is resolved once, outside the loop, so every retry uses the same
                // value. For example, "2" selects WindowHandles[1], the second handle.
                string tabIdx = rpaCommand.ReplaceText(webUserData.tab_idx, 1);
                while (true)
                {
                    try
                    {
                        // A non-numeric index throws FormatException, which is not in the retry
                        // list and is rethrown at once.
                        driver.SwitchTo().Window(driver.WindowHandles[Int32.Parse(tabIdx) - 1]);
                    }
                    catch (Exception ex)
                    {
                        logger.Exception(methodName, ex);
                        // ArgumentOutOfRangeException is what an index past the current handle
                        // count raises here. Listing it lets such an index be retried until more
                        // windows exist or time runs out.
                        if (ex is OpenQA.Selenium.ElementNotInteractableException || ex is OpenQA.Selenium.StaleElementReferenceException || ex is OpenQA.Selenium.NoSuchWindowException || ex is ArgumentOutOfRangeException)
                        {
                            System.Threading.Thread.Sleep(100);
                            // In the tab branch, wait_for_el is not checked by the contract
                            // validation. If it is missing, the first retryable error is rethrown
                            // without waiting.
                            if (rpaConfig.c_user_data?.wait_for_el != null && ExtensionClass.IsTimeDiffNotGreaterThan(ticks, UInt32.Parse(rpaConfig.c_user_data.wait_for_el)))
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
            else if (webUserData.switch_type == "iframe")
            {
                if (webUserData.ifrm_select_type == "index")
                {
                    string ifrmIdx = rpaCommand.ReplaceText(webUserData.ifrm_idx, 1);

                    // "-1" is compared after variable replacement, so a variable that resolves to
                    // -1 also returns to the top-level document, with no retry.
                    if (ifrmIdx.Equals("-1"))
                    {
                        driver.SwitchTo().DefaultContent();
                    }
                    else
                    {
                        while (true)
                        {
                            try
                            {
                                // Selenium picks a frame by index within the current browsing
                                // context, so "1" selects index 0 there, and reaching a nested
                                // frame takes successive switches.
                                driver.SwitchTo().Frame(Int32.Parse(ifrmIdx) - 1);
                            }
                            catch (Exception ex)
                            {
                                logger.Exception(methodName, ex);
                                if (ex is OpenQA.Selenium.ElementNotInteractableException || ex is OpenQA.Selenium.StaleElementReferenceException || ex is OpenQA.Selenium.NoSuchFrameException)
                                {
                                    System.Threading.Thread.Sleep(100);
                                    // Validation does not require wait_for_el for the index or
                                    // name_id routes either, so it is null-checked before it is
                                    // parsed.
                                    if (rpaConfig.c_user_data?.wait_for_el != null && ExtensionClass.IsTimeDiffNotGreaterThan(ticks, UInt32.Parse(rpaConfig.c_user_data.wait_for_el)))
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
                }
                else if (webUserData.ifrm_select_type == "name_id")
                {
                    string ifrmNameOrId = rpaCommand.ReplaceText(webUserData.ifrm_name, 1);
                    while (true)
                    {
                        try
                        {
                            // The string overload matches a frame by its name or id attribute in
                            // the current context.
                            driver.SwitchTo().Frame(ifrmNameOrId);
                        }
                        catch (Exception ex)
                        {
                            logger.Exception(methodName, ex);
                            if (ex is OpenQA.Selenium.ElementNotInteractableException || ex is OpenQA.Selenium.StaleElementReferenceException || ex is OpenQA.Selenium.NoSuchFrameException)
                            {
                                System.Threading.Thread.Sleep(100);
                                if (rpaConfig.c_user_data?.wait_for_el != null && ExtensionClass.IsTimeDiffNotGreaterThan(ticks, UInt32.Parse(rpaConfig.c_user_data.wait_for_el)))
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
                else if (webUserData.ifrm_select_type == "locator")
                {
                    while (true)
                    {
                        // The frame element is re-found on each attempt, so a stale reference is
                        // replaced on retry. wait_for_el is parsed without a null check because
                        // validation requires it for this route.
                        webElement = FindElement(UInt32.Parse(rpaConfig.c_user_data.wait_for_el));
                        if (webElement == null)
                        {
                            throw new System.Windows.Automation.ElementNotAvailableException("Element not found");
                        }
                        try
                        {
                            driver.SwitchTo().Frame(webElement);
                        }
                        catch (Exception ex)
                        {
                            logger.Exception(methodName, ex);
                            if (ex is OpenQA.Selenium.ElementNotInteractableException || ex is OpenQA.Selenium.StaleElementReferenceException || ex is OpenQA.Selenium.NoSuchFrameException)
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
            }
        }
        public override void ValidateRunServerContract()
        {
            string methodName = className + "." + nameof(ValidateRunServerContract);
            logger.Entry(methodName);

            // switch_type is always required. The later checks cover only "tab" and "iframe", so
            // any other switch_type passes validation and Run then does nothing.
            if (runTaskData?.rpa_config?.web_user_data == null ||
                webUserData?.switch_type == null)
            {
                throw new InvalidServerContractException("Invalid Server Contract");
            }
            else if ((webUserData.switch_type == "tab") && (webUserData.tab_idx == null))
            {
                throw new InvalidServerContractException("Invalid Server Contract");
            }
            else if ((webUserData.switch_type == "iframe") &&
                    (webUserData.ifrm_select_type == null ||
                     (webUserData.ifrm_select_type == "index" && webUserData.ifrm_idx == null) ||
                     (webUserData.ifrm_select_type == "name_id" && webUserData.ifrm_name == null) ||
                     (webUserData.ifrm_select_type == "locator" && (rpaConfig.c_user_data?.wait_for_el == null || webUserData.locators_list == null))))
            {
                throw new InvalidServerContractException("Invalid Server Contract");
            }
        }
    }
}
