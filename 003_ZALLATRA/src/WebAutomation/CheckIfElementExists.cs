/*
 * Reports whether a located web element exists, optionally also requiring that its text or value
 * attribute contain an expected string. Run polls FindElement from a start tick. It retries after
 * 100 ms on stale or non-interactable elements until the wait_for_el limit passes, then replaces
 * web_user_data with a fresh object holding the result and passes it to AddOutputVariable.
 * ValidateRunServerContract checks beforehand the fields Run parses.
 */
using Newtonsoft.Json;
using OpenQA.Selenium;
using OpenQA.Selenium.Remote;
using System;
using System.Threading;

namespace ZALLATRA.WebAutomation
{
class CheckIfElementExists : WebAutomationTask
{
override public bool checkAndThrowErrorForWebElementDisabled => false;
override public bool checkAndThrowErrorForWebElementDisplayed => false;
private readonly string className = "CheckIfElementExists";
private int loggerFlag = 1;
override public void Run()
{
string methodName = className + ".Run";
logger.Entry(methodName);
var elementExists = false;
uint currentTicks = NativeUtils.GetTickCount();
// loggerFlag restarts at 1 on every Run and rises with each text comparison, so each retry passes
// a new value to ReplaceText.
loggerFlag = 1;
while (true)
{
webElement = FindElement(uint.Parse(rpaConfig.c_user_data.wait_for_el));
// A missing element ends the search with elementExists still false; no exception is raised.
if (webElement == null)
{
logger.Info(methodName, "Element not found");
break;
}
try
{
var text = webElement.Text;
// Input fields often report an empty Text, so their value attribute is compared instead.
if (text == null || text?.Length == 0)
{
text = webElement.GetAttribute("value");
}
if (runTaskData.rpa_config.web_user_data.check_web == "text")
{
var elementText = rpaCommand.ReplaceText(runTaskData.rpa_config.web_user_data.text, loggerFlag);
loggerFlag ++;
if (text != null && text.Contains(elementText))
{
elementExists = true;
break;
}
}
else
{
elementExists = true;
break;
}
if (ExtensionClass.IsTimeDiffGreaterThan(currentTicks, uint.Parse(runTaskData.rpa_config.c_user_data.wait_for_el)))
{
break;
}
}
catch (Exception e)
{
logger.Exception(methodName, e);
if (e is ElementNotInteractableException || e is StaleElementReferenceException)
{
Thread.Sleep(100);
if (ExtensionClass.IsTimeDiffNotGreaterThan(currentTicks, uint.Parse(rpaConfig.c_user_data.wait_for_el)))
continue;
}
break;
}
}

// A new WebUserData drops the input locators and text; element_exists becomes "True" or "False".
runTaskData.rpa_config.web_user_data = new WebUserData();
runTaskData.rpa_config.web_user_data.element_exists = elementExists.ToString();
runTaskData.rpa_config.web_user_data.locators_list = null;
AddOutputVariable(runTaskData);
}
public override void ValidateRunServerContract()
{
string methodName = className + ".ValidateRunServerContract";
logger.Entry(methodName);
if (runTaskData?.rpa_config?.c_user_data?.wait_for_el==null || rpaConfig?.web_user_data?.check_web == null || rpaConfig.web_user_data.locators_list == null)
throw new InvalidServerContractException("Invalid Server Contract");
if (runTaskData.rpa_config.web_user_data.check_web == "text" && runTaskData.rpa_config.web_user_data.text == null)
throw new InvalidServerContractException("Invalid Server Contract");
}
}
}
