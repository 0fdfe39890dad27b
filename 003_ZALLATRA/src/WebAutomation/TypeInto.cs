/*
 * Types text into a located field through a Selenium Actions chain, turning the bracketed tokens
 * [Enter], [Tab], [Esc] and [[Shift][Enter]] into key presses. Run clears the field, or queues End
 * to append, and splits the resolved text into literal parts and tokens. It then scrolls the
 * element into view, optionally clicks it, and performs each part in order, one character at a
 * time with a pause when delay_bet is set. Not-interactable and stale errors restart the whole
 * attempt until the wait_for_el window closes. On success, the trimmed run data goes to
 * AddOutputVariable.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Interactions;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Automation;

namespace ZALLATRA.WebAutomation
{
    class TypeInto : WebAutomationTask
    {
        readonly string className = typeof(TypeInto).Name;
        /// <summary>
        /// loggerFlag is passed to ReplaceText; it starts at 1 on each Run and grows once per
        /// attempt.
        /// </summary>
        private int loggerFlag = 1;
        public override bool checkAndThrowErrorForWebElementDisabled => true;
        public override bool checkAndThrowErrorForWebElementDisplayed => true;

        public override void Run()
        {
            string methodName = className + "." + nameof(Run);
            logger.Entry(methodName);

            // One Actions chain serves every attempt. Its keystrokes go to the focused element,
            // not to webElement, so focus comes from the optional click or from the page's own
            // state.
            Actions actions = new Actions(GetWebDriver());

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
                    // "0" clears the field; any other integer keeps the content and moves to its
                    // end. A non-integer throws FormatException, which is not retried.
                    if (Int32.Parse(data.non_empty_field_behaviour) == 0)
                    {
                        webElement.Clear();
                    }
                    else
                    {
                        // End is only queued here and goes out with the first Perform below, after
                        // the scroll and the optional click. If the text splits into no parts, the
                        // final Perform sends it.
                        actions.SendKeys(Keys.End);
                    }

                    // The capturing groups keep each matched token in the Regex.Split result, and
                    // the filter drops empty strings between adjacent matches. For example,
                    // "ab[Enter]c" gives "ab", "[Enter]" and "c". "[[Shift][Enter]]" fails the
                    // first alternative at its inner bracket and matches the second as one token.
                    string[] elements = Regex.Split(text, @"(\[[^\[\]]+\])|(\[(?:\[[^\[\]]+\]){2}\])").Where(s => !string.IsNullOrEmpty(s)).ToArray();

                    ScrollIntoView(webElement, NativeUtils.GetTickCount());

                    if (webUserData.click_b_type)
                    {
                        SingleClick(webElement);
                    }

                    foreach (string part in elements)
                    {
                        if (part == "[Enter]")
                        {
                            actions.KeyDown(Keys.Enter).KeyUp(Keys.Enter);
                            actions.Perform();
                        }
                        else if (part == "[Tab]")
                        {
                            actions.KeyDown(Keys.Tab);
                            actions.KeyUp(Keys.Tab);
                            actions.Perform();
                        }
                        else if (part == "[Esc]")
                        {
                            actions.KeyDown(Keys.Escape);
                            actions.KeyUp(Keys.Escape);
                            actions.Perform();
                        }
                        else if (part == "[[Shift][Enter]]")
                        {
                            actions.KeyDown(Keys.Shift);
                            actions.SendKeys(Keys.Enter);
                            actions.KeyUp(Keys.Shift);
                            actions.Perform();
                        }
                        else
                        {
                            // Any part that is not one of the four tokens, including other
                            // bracketed text such as "[F1]", is typed literally.
                            if (ExtensionClass.IsNonNullNonEmpty(data.delay_bet))
                            {
                                foreach (char ch in part)
                                {
                                    actions.SendKeys(ch.ToString());
                                    actions.Perform();
                                    // delay_bet is parsed again for each character and used as a
                                    // sleep in milliseconds. A non-integer value throws
                                    // FormatException, which is not retried.
                                    Thread.Sleep(Int32.Parse(data.delay_bet));
                                }
                            }
                            else
                            {
                                actions.SendKeys(part);
                                actions.Perform();
                            }
                        }
                    }

                    actions.Perform();
                    loggerFlag++;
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
                        // A retry sends the whole text again, so unless non_empty_field_behaviour
                        // is 0, characters typed before the failure stay in the field.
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

            // These are the same required fields as in SetText; delay_bet is optional and is only
            // parsed when non-empty.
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
