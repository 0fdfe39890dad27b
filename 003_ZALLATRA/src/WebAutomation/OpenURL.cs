/*
 * Opens the configured base URL in a Selenium-driven browser. If the browser is set to "default"
 * it is first resolved to the system default, and a matching driver is downloaded. Run gets the
 * driver and calls OpenBrowser. Failures are sorted by their message: a missing binary becomes
 * BrowserNotInstalledException, start-up timeouts lead to restarts that keep the profile, and
 * session-creation failures log GPU details and set a flag on zallatraAutomation before a plain
 * restart. ReStartDriver quits the running drivers, can wait for the profile lock to clear,
 * discards driverInfo and calls OpenBrowser again. OpenBrowser records the active window handle on
 * rpaCommand before it navigates.
 */
using OpenQA.Selenium;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Management;
using System.Windows.Automation;

namespace ZALLATRA.WebAutomation
{
    class OpenURL : WebAutomationTask
    {
        /// <summary>
        /// Class Name
        /// </summary>
        private readonly string className = "OpenURL";

        /// <summary>
        /// Enable or disable checking element is disabled property in element (default enabled)
        /// </summary>
        public override bool checkAndThrowErrorForWebElementDisabled => false;

        /// <summary>
        /// Enable or disable checking element is displayable property in element (default enabled)
        /// </summary>
        public override bool checkAndThrowErrorForWebElementDisplayed => false;
        /// <summary>
        /// ValidateRunServerContract for server response
        /// </summary>
        /// <exception cref="InvalidServerContractException"/>
        public override void ValidateRunServerContract()
        {
            // Both checks throw the same exception. Run later reads base_url, browser and
            // url_type, so all of them must be present.
            if (runTaskData?.rpa_config?.web_config?.base_url == null)
            {
                throw new InvalidServerContractException("Invalid Server Contract");
            }
            if (webUserData?.browser == null ||
                webUserData.url_type == null ||
                webUserData.show_instance== null)
            {
                throw new InvalidServerContractException("Invalid Server Contract");
            }
        }

        public override void PreRun()
        {
            return; // This is done to restrict transaction once for general event module open
        }

        /// <summary>
        /// Lists every Win32_VideoController entry from WMI with its name and status. Any error
        /// here is logged and swallowed, so the diagnostic cannot stop the restart that follows it
        /// in Run.
        /// </summary>
        private void LogGPUDetails()
        {
            string logStrPrefix = className + ".LogGPUDetails";
            logger.Entry(logStrPrefix);

            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController");
                // Get() runs the WMI query. It is called here for the count and again for the
                // loop, so the query runs twice.
                logger.Info(logStrPrefix, string.Format("GPU list size:{0}", searcher.Get().Count), false);

                foreach (ManagementObject obj in searcher.Get())
                {
                    var gpuName = obj["Name"];
                    var gpuStatus = obj["Status"];
                    logger.Info(logStrPrefix, string.Format("GPU Name :{0} Status :{1}", gpuName, gpuStatus), false);
                }

            }
            catch (Exception ex)
            {
                logger.Exception(logStrPrefix, ex);
            }
        }

        /// <summary>
        /// OpenURL Run It will open url based on the window type
        /// </summary>
        /// <exception cref="Exception"/>
        /// <exception cref="OperationCanceledException"/>
        /// <exception cref="OpenURLTaskNotConfiguredException"/>
        /// <exception cref="InvalidURLException"/>
        public override void Run()
        {
            string logStrPrefix = className + ".Run";
            logger.Entry(logStrPrefix);

            WebConfig webConf = webConfig;
            WebUserData webUserD = webUserData;
            // If either webConfig or webUserData is missing, the method throws "Web Config
            // missing" and makes no attempt to start a browser.
            if (webConf != null && webUserD != null)
            {
                if(webUserD.browser == "default")
                {
                    // The resolved name is written into webUserD.browser before the download call
                    // below, which then uses the concrete browser name instead of "default".
                    webUserD.browser = WebDriverManager.GetInstance().GetSystemDefaultBrowser();
                }

                WebDriverManager.GetInstance().DownloadWebdriver(webUserD.browser);

                OpenQA.Selenium.WebDriver wd = null;

                try
                {
                    // The driver from this call is replaced if a restart follows. OpenBrowser
                    // calls GetWebDriver itself.
                    wd = GetWebDriver();
                    OpenBrowser();
                }
                catch (Exception ex)
                {
                    logger.Exception(logStrPrefix, ex);

                    // A missing browser executable is reported as BrowserNotInstalledException,
                    // and no restart is tried.
                    if (ex.Message.Contains("no chrome binary") || ex.Message.Contains("no msedge binary") || ex.Message.Contains("binary is not a Firefox executable"))
                    {
                        throw new BrowserNotInstalledException("Browser binary not found");
                    }
                    else if (ex.Message.Contains("timed out after"))
                    {
                        // A start-up timeout gets up to 3 restarts that keep the profile; a
                        // non-timeout failure on a restart is rethrown, and after 3
                        // timeouts control falls through to one more restart without the profile.
                        for (int retryCount = 0; retryCount < 3; retryCount++)
                        {
                            try
                            {
                                // A successful restart returns from Run at once, so the null check
                                // on wd at the end is skipped on this path.
                                wd = ReStartDriver(webConf, retainProfile: true, exceptionMessage: ex.Message);
                                return; // Success, return if no exception to stop looping.
                            }
                            catch (Exception innerEx)
                            {
                                logger.Error(logStrPrefix, string.Format("timed out after. retry count{0}", retryCount), false);
                                logger.Exception(logStrPrefix, innerEx);

                                if (innerEx.Message.Contains("timed out after"))
                                {
                                    ex = innerEx;
                                    continue; // Fail, continue looping.
                                }
                                // A restart that fails with something other than a timeout is
                                // rethrown unchanged, and the remaining retries are abandoned.
                                throw;
                            }
                        }
                    }
                    else if (ex.Message.Contains("session not created") || ex.Message.Contains("Unable to receive message from renderer"))
                    {
                        // If the GPU-disabled flag is already set, the original exception is
                        // rethrown and no restart is tried.
                        if (zallatraAutomation.gpuDisabledInWebdriverOptions)
                        {
                            throw ex;
                        }

                        LogGPUDetails();
                        // The session-not-created flag is set on the shared zallatraAutomation
                        // object before the restart below.
                        zallatraAutomation.webdriverSessionNotCreated = true;

                    }

                    // Reached for every failure not rethrown above, including after three
                    // timed-out retries. This restart does not retain the profile and passes no
                    // message.
                    wd = ReStartDriver(webConf);
                }
                // wd is null here when ReStartDriver found no driverInfo and returned null.
                if (wd == null)
                {
                    throw new Exception("Unable to load Web Driver");
                }
            }
            else
            {
                throw new Exception("Web Config missing");
            }
        }

        private OpenQA.Selenium.WebDriver OpenBrowser()
        {
            string logStrPrefix = className + ".OpenBrowser";
            logger.Entry(logStrPrefix);

            OpenQA.Selenium.WebDriver wd = GetWebDriver();
            if (wd == null)
            {
                throw new Exception("Unable to load Web Driver");
            }
            string Url = wd.Url;

            // A browser with exactly one window on a blank or new-tab page is reused as it is. For
            // example, one handle on about:blank reuses that tab, while one handle on another site
            // with url_type "newtab" opens a new tab. A url_type other than "newtab" or
            // "newwindow" stays in the current tab.
            if (wd.WindowHandles.Count != 1 ||
                !(wd.Url.Contains("chrome://new-tab-page") ||
                  wd.Url.Contains("chrome://newtab") ||
                  wd.Url.Contains("https://ntp.msn.com/edge") ||
                  wd.Url.Contains("about:blank")))
            {
                if (webUserData.url_type == "newtab")
                {
                    wd.SwitchTo().NewWindow(WindowType.Tab);
                }
                else if (webUserData.url_type == "newwindow")
                {
                    wd.SwitchTo().NewWindow(WindowType.Window);
                }
            }

            try
            {
                // Maximize failures with the listed messages are raised as
                // OpenURLTaskNotConfiguredException. Other maximize failures are only logged, and
                // navigation continues.
                wd.Manage().Window.Maximize();
            }
            catch (Exception ex)
            {
                logger.Exception(logStrPrefix, ex);

                if (ex.Message.Contains("Sequence contains no elements") ||
                    ex.Message.Contains("invalid session id") ||
                    ex.Message.Contains("An error occurred while sending the request"))
                {
                    throw new OpenURLTaskNotConfiguredException(ex.Message);
                }
            }
            if (!rpaCommand.driverInfo.isHeadLess)
            {
                BringBrowserToFront();
            }

            // The handle is stored on rpaCommand before navigation, and the window is switched
            // back to it after GoToUrl.
            rpaCommand.currentBrowserWindowHandle = wd.CurrentWindowHandle;

            // base_url goes through ReplaceText, and the result is what is navigated to.
            string displayURL = rpaCommand.ReplaceText(webConfig.base_url);

            try
            {
                wd.Navigate().GoToUrl(displayURL);
            }
            catch (Exception ex)
            {
                // Malformed-URL messages become InvalidURLException without being logged. Any
                // other navigation error is logged and rethrown.
                if (ex.Message.Contains("invalid argument") ||
                    ex.Message.Contains("Failed to write request to stream") ||
                    ex.Message.Contains("Expected \"url\" to be a valid URL"))
                {
                    throw new InvalidURLException("Invalid URL");
                }
                logger.Exception(logStrPrefix, ex);
                throw ex;
            }

            wd.SwitchTo().Window(rpaCommand.currentBrowserWindowHandle); // URLString reading takes time and the windows can change.
            return wd;
        }


        /// <summary>
        /// Returns the driver from a fresh OpenBrowser, or null when rpaCommand.driverInfo is null.
        /// When retainProfile is true it waits for the profile lock to clear after quitting the
        /// drivers.
        /// </summary>
        private OpenQA.Selenium.WebDriver ReStartDriver(WebConfig webConf, bool retainProfile = false, string exceptionMessage = null)
        {
            string logStrPrefix = className + ".ReStartDriver";
            logger.Entry(logStrPrefix);
            try
            {
                if (rpaCommand.driverInfo != null)
                {
                    rpaCommand.driverInfo.QuitAllRunningDrivers();

                    if (retainProfile)
                    {
                        // The start of the lock wait. It is also used for the elapsed time in the
                        // log line below.
                        uint drainStartMs = NativeUtils.GetTickCount();
                        // If driver crashes before user datafolder is created this will cause issue
                        // QuitAllRunningDrivers executing taskkill and driverInfo.Clear() is not executed
                        // Observed a case where the taskkill doesn't kill the specific instance
                        // Since this is a corner case enough to wait for 2 seconds to prevent breaking other functionality
                        if (rpaCommand.driverInfo.profileDataFolder == null)
                        {
                            System.Threading.Thread.Sleep(2000);
                        }
                        else
                        {
                            // Polls the profile lock every 200 ms for up to 15000 ms of tick
                            // difference, and stops early once the lock is released.
                            while (rpaCommand.driverInfo.IsProfileLocked() && ExtensionClass.IsTimeDiffNotGreaterThan(drainStartMs, 15000))
                            {
                                System.Threading.Thread.Sleep(200);
                            }
                        }
                        logger.Info(logStrPrefix, string.Format("Profile: {0} time taken to release lock :{1} ms", rpaCommand.driverInfo.profileDataFolder, NativeUtils.GetTickCount() - drainStartMs), false);
                        // If the profile is still locked, the caller's message is rethrown. Run
                        // passes a "timed out after" message, so the catch in Run treats this as
                        // another timeout and tries again.
                        if (rpaCommand.driverInfo.IsProfileLocked())
                        {
                            logger.Error(logStrPrefix, "Unable to retain profile:" + Path.GetFileName(rpaCommand.driverInfo.profileDataFolder) + ", locked", false);
                            if (exceptionMessage != null)
                            {
                                throw new Exception(exceptionMessage);
                            }
                            else
                            {
                                throw new Exception("Unable to load browser profile it is locked");
                            }

                        }
                    }
                    // driverInfo is cleared and set to null before OpenBrowser, which then calls
                    // GetWebDriver while no driverInfo is held.
                    rpaCommand.driverInfo.Clear();
                    rpaCommand.driverInfo = null;
                    return OpenBrowser();
                }
            }
            catch (Exception ex)
            {
                logger.Exception(logStrPrefix, ex);

                // The same messages that OpenBrowser maps are raised as
                // OpenURLTaskNotConfiguredException. Everything else, including the profile-lock
                // exception, is rethrown.
                if (ex.Message.Contains("Sequence contains no elements") ||
                    ex.Message.Contains("invalid session id") ||
                    ex.Message.Contains("An error occurred while sending the request"))
                {
                    throw new OpenURLTaskNotConfiguredException(ex.Message);
                }
                else
                {
                    throw ex;
                }
            }
            // Only reached when rpaCommand.driverInfo was null, so nothing was quit or reopened.
            return null;
        }
    }
}
