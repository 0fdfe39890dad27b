/*
 * Performs a single, double or right click on a located web element, chosen by click_type. Run
 * builds one Selenium Actions object and reuses it across attempts. Each attempt locates the
 * element and clicks it. After a non-interactable or stale element it waits 100 ms and retries
 * while the time since the start tick is within wait_for_el. Other errors, and these two once time
 * runs out, propagate to the caller.
 */
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Interactions;
using System;
using System.Threading;
using System.Windows.Automation;


namespace ZALLATRA.WebAutomation
{
class Click : WebAutomationTask
{
override public bool checkAndThrowErrorForWebElementDisabled => true;
override public bool checkAndThrowErrorForWebElementDisplayed => true;
private readonly string className = "Click";
override public void Run()
{
string methodName = className + ".Run";
logger.Entry(methodName);
var clicksCr = new OpenQA.Selenium.Interactions.Actions(GetWebDriver());
uint tick = NativeUtils.GetTickCount();
while (true)
{
webElement = FindElement(uint.Parse(rpaConfig.c_user_data.wait_for_el));
// A missing element fails the task at once instead of being retried.
if (webElement == null)
throw new ElementNotAvailableException("Element not found");
var web = webUserData;
try
{
// A click_type outside the three handled values performs no click and still leaves the loop
// normally.
if (web.click_type == "single")
{
                        SingleClick(webElement);
                    } else if (web.click_type == "double")
{
clicksCr.DoubleClick(webElement).Perform();
logger.Info(methodName, "Double click done in element");
}
else if (web.click_type == "right")
{
clicksCr.ContextClick(webElement).Perform();
logger.Info(methodName, "Right click done in element");
}
}
catch (Exception e)
{
logger.Exception(methodName, e);
if (e is OpenQA.Selenium.ElementNotInteractableException || e is OpenQA.Selenium.StaleElementReferenceException)
{
Thread.Sleep(100);
if (ExtensionClass.IsTimeDiffNotGreaterThan(tick, uint.Parse(rpaConfig.c_user_data.wait_for_el)))
continue;
}
throw e;
}
break;
}
}
public override void ValidateRunServerContract()
{
string methodName = className + ".ValidateRunServerContract";
logger.Entry(methodName);
if (runTaskData?.rpa_config?.web_user_data?.locators_list == null || rpaConfig?.c_user_data?.wait_for_el == null)
throw new InvalidServerContractException("Invalid Server Contract");
}
}
}
