/*
 * Quits the active WebDriver session and clears the cached driver information so later tasks do
 * not reuse it.
 */
using OpenQA.Selenium;
using System;

namespace ZALLATRA.WebAutomation
{
class CloseBrowser : WebAutomationTask
{
override public bool checkAndThrowErrorForWebElementDisabled => false;
override public bool checkAndThrowErrorForWebElementDisplayed => false;
private readonly string className = "CloseBrowser";
override public void Run()
{
string methodName = className + ".Run";
logger.Entry(methodName);
try
{
OpenQA.Selenium.WebDriver driver = GetWebDriver();
// The cached references are cleared before Quit, so they are gone even when Quit throws.
ZALLATRAAutomation.GetInstance().lastUsedDriverInfo = null;
rpaCommand.driverInfo = null;
driver.Quit();
}
catch (Exception e)
{
// Errors showing the session or window is already gone are rethrown as
// OpenURLTaskNotConfiguredException; any other exception is swallowed.
if (e.Message.Contains("invalid session id") || e.Message.Contains("An error occurred while sending the request") || e.Message.Contains("no such window") || e.Message.Contains("Tried to run command without establishing a connection") || e is OpenURLTaskNotConfiguredException)
throw new OpenURLTaskNotConfiguredException(e.Message);
}
}
/// <summary>
/// No input fields are required, so validation only logs entry.
/// </summary>
public override void ValidateRunServerContract() { string methodName = className + ".ValidateRunServerContract"; logger.Entry(methodName);
}
}
}
