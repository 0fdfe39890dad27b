/*
 * Shared Selenium behaviour for web automation tasks: getting the task's WebDriver, locating
 * elements from the task's stored locators, scrolling, reading text, clicking and bringing the
 * browser window to the front. FindElement with a timeout repeats the single-pass FindElement
 * every 200 ms until an element is found or time runs out. The single pass tries each locator in
 * turn, or hands a list containing a shadow DOM locator to SearchForShadowElement, which tries an
 * injected XPath-walking script and then a host-plus-CSS search inside the shadow root.
 * GetWebDriver creates the driver on the task's rpaCommand when it is missing and records it as
 * the singleton's last used driver, which BringBrowserToFront and tasks in the unsupported list
 * later read. WebDriverInfo holds one driver's browser, version, paths and headless flag, and can
 * kill driver and browser processes launched by the agent.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Interactions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows.Automation;
using ZALLATRA.WebAutomation;

namespace ZALLATRA.WebAutomation
{
    /// <summary>
    /// Base for web tasks; derived tasks supply the two check flags that decide how the timed
    /// FindElement treats disabled or hidden elements, and their own Run.
    /// </summary>
    abstract class WebAutomationTask : ZALLATRATask
    {
        /// <summary>
        /// Prefix for every logger name built in this class.
        /// </summary>
        private readonly string className = "WebAutomationTask";
        /// <summary>
        /// Passed to rpaCommand.ReplaceText with each locator; the timed FindElement resets it to 1
        /// and raises it after each pass, and the shadow search raises it once per locator.
        /// </summary>
        private int loggerFlag = 1;
        /// <summary>
        /// Public element slot; SingleClick's file-input branch moves the pointer to this field.
        /// </summary>
        public IWebElement webElement = null;
        protected WebAutomationTask() : base()
        {
        }

        /// <summary>
        /// When true, a found but disabled element keeps the timed FindElement polling, and at
        /// timeout it raises ElementDisabledException instead of returning the element.
        /// </summary>
        public abstract bool checkAndThrowErrorForWebElementDisabled
        {
            get;
        }

        /// <summary>
        /// Checked only after the timeout has passed: when true, a found but hidden element then
        /// raises ElementInVisibleException; before the timeout, display state does not delay the
        /// return.
        /// </summary>
        public abstract bool checkAndThrowErrorForWebElementDisplayed
        {
            get;
        }

        /// <summary>
        /// Read from runTaskData on every access, so a replaced run configuration is seen on the
        /// next call.
        /// </summary>
        public WebConfig webConfig
        {
            get
            {
                return this.runTaskData.rpa_config.web_config;
            }
        }

        public WebUserData webUserData
        {
            get
            {
                return this.runTaskData.rpa_config.web_user_data;
            }
        }
        /// <summary>
        /// Returns the same web_user_data object as webUserData, so output written through it lands
        /// in the web user data.
        /// </summary>
        public override IOutputUserData outputUserData
        {
            get
            {
                return this.runTaskData.rpa_config.web_user_data;
            }
        }

        public RPAConfig rpaConfig
        {
            get
            {
                return this.runTaskData.rpa_config;
            }
        }

        /// <summary>
        /// Raises the browser window before the task runs; if no visible browser is known, nothing
        /// happens.
        /// </summary>
        public override void PreRun()
        {
            BringBrowserToFront();
        }

        /// <summary>
        /// No contract checks are done for web tasks at this level.
        /// </summary>
        public override void ValidateConfigServerContract()
        {

        }

        public override void ValidateRecordServerContract()
        {

        }

        public override void ValidateRunServerContract()
        {

        }

        /// <summary>
        /// Left empty here; the concrete web tasks provide the actual work.
        /// </summary>
        public override void Run()
        {

        }

        public override bool Config(ref object confOut, object confIn = null)
        {
            logger.Entry(className + ".Config");
            // Web steps are not configured through the agent.
            return false;
        }

        public override bool Record(ref object recOut, object recIn = null)
        {
            logger.Entry(className + ".Record");
            // Web steps are not recorded through the agent.
            return false;
        }

        /// <summary>
        /// Single search pass with no waiting. A keyName picks that named locator list (an unknown
        /// key leaves the list empty and yields null); null uses locators_list. If any locator is a
        /// shadow DOM one, the whole list goes to SearchForShadowElement. Otherwise locators are
        /// tried in order and the first one matching exactly one element wins; zero or several
        /// matches move on. Example: an Id matching two elements then an XPath matching one returns
        /// the XPath's element, logged with Loop Index:2.
        /// </summary>
        public IWebElement FindElement(string? keyName = null,bool includeLog=true)
        {
            string loggername = className + ".FindElement";
            List<Locator> locatorslist = new List<Locator>();
            if (keyName!=null)
            {
                // Dictionary keys are unique, so at most one list is picked here.
                foreach (string keyname in this.webUserData.locators.Keys)
                {
                    if (keyname == keyName)
                    {
                        locatorslist = this.webUserData.locators[keyName];
                    }
                }
            }
            else
            {
                locatorslist = this.webUserData.locators_list;
            }
            // The driver is fetched before any locator is tried, so a missing driver throws
            // OpenURLTaskNotConfiguredException even for an empty list.
            WebDriver webdriver = this.GetWebDriver();
            int index = 1;
            bool isShadowDomLocatorPresent = false;
            foreach(Locator locator in locatorslist)
            {
                if (locator.locator_type == WebAutomationElement.ShadowDOM)
                {
                    isShadowDomLocatorPresent = true;
                }
            }
            if (!isShadowDomLocatorPresent)
            {
                foreach (Locator locator in locatorslist)
                {
                    ReadOnlyCollection<IWebElement>? elements = null;
                    string value = rpaCommand.ReplaceText(locator.locator, loggerFlag);
                    // A locator type not listed below leaves elements null, so that locator is
                    // skipped.
                    switch (locator.locator_type)
                    {
                        case WebAutomationElement.Name:
                            elements = webdriver.FindElements(By.Name(value));
                            break;
                        case WebAutomationElement.Id:
                            elements = webdriver.FindElements(By.Id(value));
                            break;
                        case WebAutomationElement.Xpath:
                            elements = webdriver.FindElements(By.XPath(value));
                            break;
                        case WebAutomationElement.CssSelector:
                            elements = webdriver.FindElements(By.CssSelector(value));
                            break;
                    }

                    // Only a unique match is accepted; several matches are just logged so that a
                    // later, more specific locator can be tried.
                    if (elements?.Count == 1)
                    {
                        if (includeLog)
                        {
                            logger.Info(loggername, "Count :" + elements.Count + $" Loop Index:{index}" + " locator.locator_type :" + locator.locator_type + " locator.locator :" + value);
                        }
                        return elements.ElementAt(0);
                    }
                    else
                    if (elements?.Count > 1)
                    {
                        if (includeLog)
                        {
                            logger.Info(loggername, "Count :" + elements.Count + " locator.locator_type :" + locator.locator_type + " locator.locator :" + value);
                        }
                    }
                    index++;
                }
            }
            else
            {
                return SearchForShadowElement(locatorslist);

            }
            // Null tells the timed overload to poll again.
            return null;
        }


        /// <summary>
        /// Last matching XPath and shadow DOM locators are collected first: a ShadowDOM value
        /// starting with /html or //html becomes the XPath, any other becomes a CSS selector. The
        /// XPath is walked by script through light and shadow trees; if that gives nothing, the
        /// XPath is cut to the shadow host and the CSS selector is run inside that host's shadow
        /// root. Every failed fallback sleeps one second and throws ElementNotAvailableException
        /// rather than returning null.
        /// </summary>
        public IWebElement SearchForShadowElement(List<Locator> locatorsList)
        {

            var loggername = className + ".SearchForShadowElement";
            var driver = this.GetWebDriver();
            IWebElement? shadowElement = null;
            // Captured by the local function below, so the locator loop must set it before
            // GetJSShadowElement runs.
            string xPath = "";

            // Sets shadowElement only on success and swallows every error, so the caller decides
            // on the fallback purely from shadowElement being null.
            void GetJSShadowElement()
            {
                try
                {
                    // The script strips a leading /html or //html and starts from documentElement,
                    // splits the path into tag steps with an optional 1-based index, and for a //
                    // step picks from the node's descendants followed by its shadow root's
                    // descendants, for a / step from its children and then its shadow root's
                    // children. Example: /html/body/my-app//button[2] walks body, then my-app,
                    // then the second button in that combined list. It returns [node, jsPath], or
                    // [null, path with an error marker] when a step finds nothing.
                    var response = (ReadOnlyCollection<object>)((IJavaScriptExecutor)this.GetWebDriver()).ExecuteScript(
                        @"
                       function xpathToJs(xpath, root = document) {
                        let contextNode = root;
                        // Handle the starting point more gracefully
                        if (xpath.startsWith('/html')) {
                            contextNode = root.documentElement;
                            xpath = xpath.substring(5); 
                        }
                        else if (xpath.startsWith('//html')) {
                            contextNode = root.documentElement;
                            xpath = xpath.substring(6);
                        } 
                        else if (xpath.startsWith('.')) {
                            xpath = xpath.substring(1);
                        }
                        let jsPath = (contextNode === root) ? 'document' : 'document.documentElement';
    
                        const steps = xpath.match(/(\/\/|\/)[a-zA-Z0-9_-]+(\[\d+\])?/g);
                        if (!steps) return { element: document.querySelector(xpath), jsPath: `document.querySelector('${xpath}')` };

                        for (const step of steps) {
                            const isDescendant = step.startsWith('//');
                            const query = step.replace(/^\/+/, '');
        
                            const match = query.match(/^([a-zA-Z0-9_-]+)(?:\[(\d+)\])?$/);
                            if (!match) { continue; }
                            const tagName = match[1].toLowerCase();
                            const index = match[2] ? parseInt(match[2], 10) - 1 : 0;
        
                            let nextNode = null;
                            let pathSegment = '';
                            let found = false;

                            if (isDescendant) {
                                let candidates = Array.from(contextNode.querySelectorAll(tagName));
                                if (contextNode.shadowRoot) {
                                    candidates = candidates.concat(Array.from(contextNode.shadowRoot.querySelectorAll(tagName)));
                                }
                                if (candidates[index]) {
                                    nextNode = candidates[index];
                                    if(nextNode.getRootNode() === contextNode.shadowRoot){
                                         pathSegment = `.shadowRoot.querySelectorAll('${tagName}')[${Array.from(contextNode.shadowRoot.querySelectorAll(tagName)).indexOf(nextNode)}]`;
                                    } else {
                                         pathSegment = `.querySelectorAll('${tagName}')[${Array.from(contextNode.querySelectorAll(tagName)).indexOf(nextNode)}]`;
                                    }
                                }

                            } else { 
                                let lightCandidates = Array.from(contextNode.children).filter(c => c.tagName.toLowerCase() === tagName);
                                if (lightCandidates[index]) {
                                    nextNode = lightCandidates[index];
                                    pathSegment = `.querySelectorAll(':scope > ${tagName}')[${index}]`;
                                } 
                                else if (contextNode.shadowRoot) {
                                    let shadowCandidates = Array.from(contextNode.shadowRoot.children).filter(c => c.tagName.toLowerCase() === tagName);
                                    if (shadowCandidates[index]) {
                                        nextNode = shadowCandidates[index];
                                        pathSegment = `.shadowRoot.querySelectorAll('${tagName}')[${index}]`;
                                    }
                                }
                            }
        
                            if (nextNode) {
                                contextNode = nextNode;
                                jsPath += pathSegment;
                                console.log(jsPath);
                            } else {
                                 jsPath += `/* ERROR: Step ""${step}"" failed */`;
                                 console.log(jsPath);
                                 return [null,jsPath];
                            }
                        }
                        return [contextNode,jsPath];
                        }
                        return xpathToJs(arguments[0],document);
                ", xPath);

                    // Success needs both entries and a non-null element; response[1] is the
                    // script's built JavaScript path, logged for diagnosis.
                    if (response.Count > 1 && response[0] != null)
                    {
                        logger.Info(loggername, "JS shadow DOM fetch success");
                        logger.Info(loggername, $"JS shadow DOM selector : {response[1]}");
                        shadowElement = (IWebElement)response[0];
                    }
                    else
                    {
                        // A null element with a path means a step failed; the path shows where the
                        // walk stopped.
                        if (response.Count > 1 && response[0] == null)
                        {
                            logger.Info(loggername, $"JS shadow DOM fetch failed at : {response[1]}");
                        }
                        logger.Info(loggername, $"JS shadow DOM approach returned null. switching to fallback.");
                    }
                }
                catch (Exception ex)
                {
                    // Script errors and a result that cannot be cast to a collection both land
                    // here and lead to the fallback.
                    logger.Info(loggername, $"JS shadow DOM approach failed: {ex.Message}. switching to fallback.");
                }
            }

            // --- 1. Paths to find the target shadow host ---
            string cssSelector = "";
            ReadOnlyCollection<IWebElement>? elements = null;
            // Later locators overwrite earlier ones, so the last XPath-like and the last CSS-like
            // value are what both approaches use.
            foreach (Locator locator in locatorsList)
            {
                string value = rpaCommand.ReplaceText(locator.locator, loggerFlag);
                loggerFlag++;
                switch (locator.locator_type)
                {
                    case WebAutomationElement.Xpath:
                        xPath = value;
                        break;
                    case WebAutomationElement.ShadowDOM:
                        if (value.StartsWith("/html") || value.StartsWith("//html"))
                        {
                            xPath = value;
                            logger.Info(loggername, xPath);
                        }
                        else
                        {
                            cssSelector = value;
                            logger.Info(loggername, cssSelector);
                        }
                        break;
                }
            }

            // The script approach runs first; the Selenium fallback is used only when it yields no
            // element.
            GetJSShadowElement();
            if (shadowElement != null)
            {
                return shadowElement;
            }
            logger.Info(loggername, $"initiating fallback...");
            // The host XPath ends where the next // begins. Example: //html/body/app-root//input
            // has startOffset 2, the next // sits at index 20, so the host is
            // //html/body/app-root. With no later // the whole XPath is used as the host.
            string hostXPath = xPath;
            if (!string.IsNullOrEmpty(xPath))
            {
                int startOffset = xPath.StartsWith("//html") ? 2 : 0;
                int nextSlashIndex = xPath.IndexOf("//", startOffset);
                // Requiring an index past startOffset keeps a leading // of the path from being
                // taken as the cut point.
                if (nextSlashIndex > startOffset)
                {
                    hostXPath = xPath.Substring(0, nextSlashIndex);
                }
            }

            // The fallback needs both a host path and a selector to run inside the host's shadow
            // root.
            if (string.IsNullOrEmpty(hostXPath) || string.IsNullOrEmpty(cssSelector))
            {
                logger.Info(loggername, $"fallback failed as the required selectors are not present");
                Thread.Sleep(1000);
                throw new ElementNotAvailableException();
            }

            // --- 2. APPROACH A: Selenium GetShadowRoot() ---
            logger.Info(loggername, $"Selenium fallback - hostXPath: {hostXPath}, cssSelector: {cssSelector}");

            IWebElement? shadowHostElement = null;
            try
            {
                // Selenium's FindElement throws when no element matches, which is turned into
                // ElementNotAvailableException.
                shadowHostElement = driver.FindElement(By.XPath(hostXPath));
            }
            catch (Exception ex)
            {
                logger.Info(loggername, $"Selenium fallback: shadow host not found at '{hostXPath}': {ex.Message}");

                throw new ElementNotAvailableException();
            }

            // Try Selenium's official GetShadowRoot()
            ISearchContext? shadowRoot = null;
            try
            {
                // GetShadowRoot throws when the host exposes no shadow root or the driver cannot
                // provide one; the JavaScript shadowRoot property is tried next.
                shadowRoot = shadowHostElement.GetShadowRoot();
            }
            catch (Exception ex)
            {
                logger.Info(loggername, $"GetShadowRoot() failed: {ex.Message}. Trying JS shadowRoot property...");

                // --- 3. APPROACH B fallback: access shadowRoot via JS ---
                try
                {
                    // The shadowRoot property returns null for a closed shadow root, which is
                    // caught by the null check below.
                    shadowRoot = (ISearchContext?)((IJavaScriptExecutor)this.GetWebDriver())
                        .ExecuteScript("return arguments[0].shadowRoot;", shadowHostElement);
                }
                catch (Exception ex2)
                {
                    logger.Info(loggername, $"JS shadowRoot property access also failed: {ex2.Message}");
                }
            }

            if (shadowRoot == null)
            {

                logger.Info(loggername, "Selenium fallback: could not obtain shadow root from host element");
                Thread.Sleep(1000);
                throw new ElementNotAvailableException();
            }


            // --- 4. Search inside the shadow root using FindElements ---
            ReadOnlyCollection<IWebElement>? shadowElements = shadowRoot.FindElements(By.CssSelector(cssSelector));

            // Unlike the light DOM pass, several matches are accepted and the first is returned.
            if (shadowElements != null && shadowElements.Count > 0)
            {
                logger.Info(loggername, "Selenium GetShadowRoot fallback success");
                return shadowElements[0];
            }
            // The pause before throwing spaces out the retries of the timed FindElement.
            Thread.Sleep(1000);
            throw new ElementNotAvailableException();
        }

        /// <summary>
        /// Asks the page to smooth-scroll the element to the centre, then checks whether its
        /// bounding box lies wholly inside the viewport; it repeats until that holds or wait_for_el
        /// milliseconds have passed since startTime. A pass without error does not sleep, so
        /// scrolling is re-requested at once. Errors are retried after 200 ms while time remains
        /// and the current browser window is still open, otherwise rethrown. wait_for_el is parsed
        /// on each check, so a non-numeric value throws FormatException.
        /// </summary>
        public void ScrollIntoView(IWebElement element, uint startTime)
        {
            while (ExtensionClass.IsTimeDiffNotGreaterThan(startTime, uint.Parse(this.runTaskData.rpa_config.c_user_data.wait_for_el)))
            {
                try
                {
                    string scriptSmoothScrollTo = "var options = { behavior: 'smooth', block: 'center', inline: 'center' };" +
                        "arguments[0].scrollIntoView(options);";
                    ((IJavaScriptExecutor)this.GetWebDriver()).ExecuteScript(scriptSmoothScrollTo, element);
                    // A partly visible element fails this test; window.innerHeight and innerWidth
                    // fall back to the document element's client size when they are zero or
                    // missing.
                    if ((bool)((IJavaScriptExecutor)this.GetWebDriver()).ExecuteScript("var rect = arguments[0].getBoundingClientRect();" +
                    "return ( " +
                    "rect.top >= 0 && rect.left >= 0 && rect.bottom <= (window.innerHeight || document.documentElement.clientHeight) && rect.right <= (window.innerWidth || document.documentElement.clientWidth));",
                    element))
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {

                    Thread.Sleep(200);
                    // If the task's window handle is gone the error cannot clear by waiting, so it
                    // is rethrown even with time left.
                    if ((ExtensionClass.IsTimeDiffNotGreaterThan(startTime, uint.Parse(this.runTaskData.rpa_config.c_user_data.wait_for_el)))
                        && (this.rpaCommand.driverInfo.driver.WindowHandles.Contains(this.rpaCommand.currentBrowserWindowHandle)))
                    {
                        continue;
                    }
                    throw ex;

                }
            }

        }
        /// <summary>
        /// Falls back from the element's visible text to its value attribute and then to its
        /// innerText read by script. Example: a text input holding typed text has empty Text but a
        /// filled value attribute. A script failure gives an empty string; errors from Text or
        /// GetAttribute are not caught.
        /// </summary>
        public string GetTextFromWeb(IWebElement element)
        {
            string res = element.Text;
            if (ExtensionClass.IsNullOrEmpty(res))
            {
                res = element.GetAttribute("value");
                try
                {
                    if (ExtensionClass.IsNullOrEmpty(res))
                    {
                        var textObject = ((IJavaScriptExecutor)this.GetWebDriver()).ExecuteScript("return arguments[0].innerText;", element);
                        res = textObject != null ? textObject.ToString() : "";
                    }
                }
                catch
                {
                    res = "";
                }
            }
            return res;
        }
        /// <summary>
        /// Polls the single-pass FindElement every 200 ms. Before the timeout, a found element is
        /// returned at once if it is enabled or the disabled check is off; a disabled one keeps the
        /// loop going. Once the elapsed time exceeds millisecond, the last result is returned,
        /// which may be null, after the disabled and displayed checks. Example: millisecond 5000
        /// and an element that stays disabled with the check on gives ElementDisabledException on
        /// the first pass past 5000 ms.
        /// </summary>
        public IWebElement FindElement(uint millisecond, string? keyName = null, bool includeLog = true)
        {
            string loggername = className + ".FindElement(millisecond)";
            logger.Entry(loggername);
            List<string>? errorMessages = null;
            uint startTime = NativeUtils.GetTickCount();
            // Restarting the flag makes each timed search begin ReplaceText calls from 1.
            this.loggerFlag = 1;
            while (true)
            {
                try
                {
                    IWebElement? elementFound = this.FindElement(keyName, includeLog);
                    this.loggerFlag++;
                    // Unsigned subtraction keeps the elapsed time correct when the tick counter
                    // wraps.
                    uint timeDiff = NativeUtils.GetTickCount() - startTime;
                    if (elementFound != null && includeLog)
                    {
                        logger.Info(loggername, string.Format("element.Enabled:{0} element.Displayed:{1}", elementFound.Enabled, elementFound.Displayed));
                    }
                    if ((elementFound != null) || timeDiff > millisecond)
                    {
                        // Past the timeout the element is returned as found, even if null, so
                        // callers must check for null.
                        if (timeDiff > millisecond)
                        {
                            if (this.checkAndThrowErrorForWebElementDisabled && elementFound != null && !elementFound.Enabled)
                            {
                                throw new ElementDisabledException("Element is disabled");
                            }
                            if (this.checkAndThrowErrorForWebElementDisplayed && elementFound != null && !elementFound.Displayed)
                            {
                                throw new ElementInVisibleException("Element is not visible");
                            }
                            logger.Info(loggername, string.Format("Time taken to find element:{0}", timeDiff));
                            return elementFound;
                        }
                        // Only reached with a found element, since a null one within the timeout
                        // skips this block.
                        if ((elementFound.Enabled) || (!this.checkAndThrowErrorForWebElementDisabled))
                        {
                            logger.Info(loggername, string.Format("Time taken to find element:{0}", timeDiff));
                            return elementFound;
                        }
                    }
                    // Fixed pause between passes; the total wait can exceed millisecond by up to
                    // one pass plus this pause.
                    Thread.Sleep(200);

                }
                catch (Exception ex)
                {
                    // Errors meaning there is no driver or no window are rethrown at once, as
                    // retrying cannot help.
                    if (ex.Message.Contains("Unable to load Web Driver") || ex.Message.Contains("no such window") ||
                        ex.Message.Contains("Tried to run command without establishing a connection"))
                    {
                        throw ex;
                    }
                    // Each distinct message is logged once, so a repeating error does not flood
                    // the log on every 200 ms pass.
                    if (errorMessages == null)
                    {
                        errorMessages = new List<string>() { ex.Message };
                        logger.Exception(loggername, ex);
                    }
                    else if (!errorMessages.Contains(ex.Message))
                    {
                        errorMessages.Add(ex.Message);
                        logger.Exception(loggername, ex);
                    }
                    // Session or transport failures become OpenURLTaskNotConfiguredException so
                    // the caller sees that the browser session is not usable.
                    if ((ex.Message.Contains("invalid session id"))
                        || ex.Message.Contains("An error occurred while sending the request")
                        || ex.Message.Contains("no such window") || ex.Message.Contains("Tried to run command without establishing a connection"))
                    {
                        throw new OpenURLTaskNotConfiguredException(ex.Message);
                    }
                    // Other errors are retried until the timeout; OutputVariableNotFoundException
                    // is rethrown at once.
                    if ((NativeUtils.GetTickCount() - startTime > millisecond) || ex is OutputVariableNotFoundException)
                    {
                        throw ex;
                    }
                }
            }
        }
        /// <summary>
        /// Checkbox and radio inputs and flt-semantics-placeholder elements (either case) are
        /// clicked through a script click, file inputs through an Actions pointer move and click,
        /// and everything else through the native Click. The tag name and type are logged before
        /// clicking.
        /// </summary>
        public void SingleClick(IWebElement element)
        {
            string loggername = className + ".SingleClick";
            logger.Info(loggername, "Tag Name:" + element.TagName + " Type:" + element.GetAttribute("type"));
            try
            {
                if (element.TagName == "input" && (element.GetAttribute("type") == "checkbox" || element.GetAttribute("type") == "radio")
                    || element.TagName == "FLT-SEMANTICS-PLACEHOLDER" || element.TagName == "flt-semantics-placeholder")

                {
                    ((IJavaScriptExecutor)this.GetWebDriver()).ExecuteScript("arguments[0].click();", element);
                }
                else if (element.TagName == "input" && element.GetAttribute("type") == "file")
                {
                    new Actions(this.GetWebDriver()).MoveToElement(this.webElement).Click().Perform();
                }
                else
                {

                    element.Click();
                }
                logger.Info(loggername, "Single click done in element");
            }
            catch (Exception ex)
            {
                // These two messages are mapped to OpenURLTaskNotConfiguredException; any other
                // error is rethrown unchanged.
                if (ex.Message.Contains("chromeWindow is null") || ex.Message.Contains("Sequence contains no elements"))
                {
                    throw new OpenURLTaskNotConfiguredException(ex.Message);
                }
                throw ex;
            }
           
        }
        /// <summary>
        /// String codes compared with Locator.locator_type; any other code is ignored by both
        /// search methods.
        /// </summary>
        private struct WebAutomationElement
        {
            public const string CssSelector = "0";
            public const string Xpath = "1";
            public const string Id = "2";
            public const string Name = "3";
            public const string ShadowDOM = "4";
        }
        /// <summary>
        /// Gets a initailised WebDriver per task per session
        /// </summary>
        /// <returns>WebDriver</returns>
        /// <exception cref="OpenURLTaskNotConfiguredException"></exception>
        public WebDriver GetWebDriver()
        {
            // Task types in this list do not open their own driver and reuse the last driver any
            // task used, failing if none exists.
            if (this.rpaCommand.unsupportedWebConfigTasks.Contains(runTaskData.type))
            {
                if (ZALLATRAAutomation.GetInstance().lastUsedDriverInfo?.driver != null)
                {
                    return ZALLATRAAutomation.GetInstance().lastUsedDriverInfo.driver;
                }
                else
                {
                    throw new OpenURLTaskNotConfiguredException("Unable to load Web Driver");
                }
            }
            else
            {
                // The driver is created only once per rpaCommand; an empty browser name is passed
                // when webUserData has none, and headless mode is requested when show_instance is
                // "hidden".
                if (rpaCommand.driverInfo == null || rpaCommand.driverInfo.driver == null)
                {
                    rpaCommand.driverInfo = WebDriverManager.GetInstance().GetDriver(this.webUserData?.browser ?? "", this.rpaCommand, this.webUserData.show_instance == "hidden" ? true : false);
                    if (rpaCommand.driverInfo == null)
                    {
                        throw new OpenURLTaskNotConfiguredException("Unable to load Web Driver");
                    }
                }
                // Each successful call records the driver so BringBrowserToFront and tasks in the
                // unsupported list can reach it.
                ZALLATRAAutomation.GetInstance().lastUsedDriverInfo = rpaCommand.driverInfo;
                return rpaCommand.driverInfo.driver;
            }
        }
        /// <summary>
        /// Takes the browser name and headless flag from this task's driver or, if it has none,
        /// from the last used driver; a missing flag counts as headless, which skips everything.
        /// Known names are mapped to process executables and unknown names are searched as given.
        /// For up to 15 seconds it scans the process list taken once before the loop and brings
        /// forward the main window of a matching process, sleeping 200 ms after every scan.
        /// </summary>
        public void BringBrowserToFront()
        {
            string loggername = className + ".BringBrowserToFront";
            logger.Entry(loggername);
            string? switchBrowserName = "";
            bool isRunningInHeadLess = false;
            if (rpaCommand.driverInfo == null)
            {
                switchBrowserName = ZALLATRAAutomation.GetInstance().lastUsedDriverInfo?.browserName;
                isRunningInHeadLess = ZALLATRAAutomation.GetInstance().lastUsedDriverInfo?.isHeadLess ?? true;
            }
            else
            {
                switchBrowserName = rpaCommand?.driverInfo?.browserName ?? "";
                isRunningInHeadLess = rpaCommand?.driverInfo?.isHeadLess ?? true;
            }
            if (switchBrowserName.IsNonNullNonEmpty() && !isRunningInHeadLess)
            {
                switch (switchBrowserName)
                {
                    case "chrome":
                        switchBrowserName = $"{BrowserProcessName.Chrome}";
                        break;
                    case "edge":
                        switchBrowserName = $"{BrowserProcessName.Edge}";
                        break;
                    case "ulaa":
                        switchBrowserName = $"{BrowserProcessName.Ulaa}";
                        break;
                    case "firefox":
                        switchBrowserName = $"{BrowserProcessName.Firefox}";
                        break;
                }
                List<System.Diagnostics.Process> browserProcess = RPAUtils.FindProcessesByName(switchBrowserName);
                uint startTime = NativeUtils.GetTickCount();
                bool fgApp = false;
                while (ExtensionClass.IsTimeDiffNotGreaterThan(startTime, 15000) && !fgApp)
                {

                    if (browserProcess != null)
                    {
                        foreach (var process in browserProcess)
                        {
                            string commandLine = RPAUtils.TryGetCommandLine(process.Id);
                            
                            // Only browsers started with the agent's marker in their command line
                            // qualify, except Firefox, whose processes are accepted without that
                            // check.
                            if ((commandLine != null && commandLine.Contains("zohorpa")) || switchBrowserName=="firefox.exe")
                            {
                                try
                                {
                                    IntPtr hwnd = process?.MainWindowHandle ?? IntPtr.Zero;
                                    if (hwnd != IntPtr.Zero)
                                    {
                                        // The scan stops at the first process with a window
                                        // whatever the result; a false result lets the outer loop
                                        // try again after the pause.
                                        fgApp = rpaCommand.BringProcessFront(hwnd);
                                        break;

                                    }
                                }

                                catch { }
                            }
                        }
                    }
                    Thread.Sleep(200);
                }
                uint elapsedTime = ExtensionClass.GetTimeDiff(startTime, NativeUtils.GetTickCount());
                this.logger.Info(loggername, String.Format("loop time{0}",elapsedTime));
            }
        }

        /// <summary>
        /// Runs a script that walks from the element up to the document and builds an absolute
        /// XPath of lower-case node names, each with its 1-based position among earlier siblings of
        /// the same name. Example: the third div directly under body gives /html[1]/body[1]/div[3].
        /// It uses rpaCommand.driverInfo.driver directly, so unlike GetWebDriver it creates no
        /// driver.
        /// </summary>
        public string GetXPath(IWebElement element)
        {
            string script = """

            function absoluteXPath(element) {
                var component, components = [];
                var parent = null;
                var xpath = '';
                var GetPosition = function(element) {
                    var position = 1, curNode;
                    if (element.nodeType == Node.ATTRIBUTE_NODE) {
                        return null;
                    }
                    for (curNode = element.previousSibling; curNode; curNode = curNode.previousSibling) {
                        if (curNode.nodeName == element.nodeName) {
                            ++position;
                        }
                    }
                    return position;
                }

                if (element instanceof Document) {
                    return '/';
                }

                for (; element && !(element instanceof Document); element = element.nodeType == Node.ATTRIBUTE_NODE ? element.ownerElement : element.parentNode) {
                    component = components[components.length] = {};
                    switch (element.nodeType) {
                        case Node.TEXT_NODE:
                            component.name = 'text()';
                            break;
                        case Node.ATTRIBUTE_NODE:
                            component.name = '@' + element.nodeName;
                            break;
                        case Node.PROCESSING_INSTRUCTION_NODE:
                            component.name = 'processing-instruction()';
                            break;
                        case Node.COMMENT_NODE:
                            component.name = 'comment()';
                            break;
                        case Node.ELEMENT_NODE:
                            component.name = element.nodeName;
                            break;
                    }
                    component.position = GetPosition(element);
                }

                for (var i = components.length - 1; i >= 0; i--) {
                    component = components[i];
                    xpath += '/' + component.name.toLowerCase();
                    if (component.position !== null && component.position >= 1) {
                        xpath += '[' + component.position + ']';
                    }
                }

                return xpath;
            }

            return absoluteXPath(arguments[0]);
            """;
            return (string)((IJavaScriptExecutor)this.rpaCommand.driverInfo.driver).ExecuteScript(script, element);
        }
    }

    /// <summary>
    /// Describes one driver session: the Selenium driver, the browser's name and version, where the
    /// matching driver binary lives, whether it runs headless, and its profile folder.
    /// </summary>
    class WebDriverInfo
    {
        private static RPALogger logger = RPALogger.GetLogger();
        /// <summary>
        /// Log prefix shared with the driver manager's entries, so these logs read as coming from
        /// WebDriverManager.
        /// </summary>
        private static string classname = "WebDriverManager";
        public OpenQA.Selenium.WebDriver? driver;
        public string? browserName;
        public string? driverVersion;
        public string? browserVersion;
        public string? driverPath;
        public string? baseDriverPath;
        public bool isHeadLess;
        private int[]? driverProcessToBeKillIds;
        private string? driverProcessNameForQuit;
        public string? profileDataFolder;

        /// <summary>
        /// The default browser is resolved to the system's default before its version is read; no
        /// version means the browser is not installed and the constructor throws. The driver folder
        /// is the browser's base folder plus the version, e.g. a version 120.0 gives base\120.0.
        /// </summary>
        public WebDriverInfo(string bName)
        {
            string loggername = classname + ".WebDriverInfo";
            logger.Entry(loggername);
            this.browserName = bName;
            if (this.browserName == Browser.Default)
            {
                this.browserVersion = WebDriverManager.GetInstance().GetBrowserVersion(WebDriverManager.GetInstance().GetSystemDefaultBrowser());
            }
            else
            {
                this.browserVersion = WebDriverManager.GetInstance().GetBrowserVersion(this.browserName);
            }
            logger.Info(loggername, "Browser name:" + this.browserName + " version:" + this.browserVersion);
            if (this.browserVersion == null)
            {
                throw new BrowserNotInstalledException("Unable to get Browser version or Browser not installed");
            }
            this.baseDriverPath = RPAUtils.GetDriverFolderBasePath(bName);
            this.driverPath = this.baseDriverPath + "\\" + this.browserVersion;


        }

        /// <summary>
        /// Leaves every field unset and isHeadLess false.
        /// </summary>
        public WebDriverInfo()
        {

        }

        /// <summary>
        /// With allDrivers true, drivers of all three kinds are killed; otherwise only the driver
        /// for browserName, where chrome and ulaa share chromedriver. Each driver kill pass also
        /// kills this object's browser processes, and an unlisted browser name kills nothing.
        /// </summary>
        public void QuitAllRunningDrivers(bool allDrivers = false)
        {
            string loggername = classname + ".QuitAllRunningDrivers";
            logger.Entry(loggername);

            if (allDrivers)
            {
                inKillDrivers("chromedriver");
                inKillDrivers("geckodriver");
                inKillDrivers("msedgedriver");
                return;
            }

            if (this.browserName == "chrome")
            {
                logger.Info(loggername, "Quiting: chromedriver");
                inKillDrivers("chromedriver");
            }
            else if (this.browserName == "firefox")
            {
                logger.Info(loggername, "Quiting: geckodriver");
                inKillDrivers("geckodriver");
            }
            else if (this.browserName == "edge")
            {
                logger.Info(loggername, "Quiting: msedgedriver");
                inKillDrivers("msedgedriver");
            }
            else if (this.browserName == "ulaa")
            {
                logger.Info(loggername, "Quiting: chromedriver");
                inKillDrivers("chromedriver");
            }
            return;


            /// <summary>
            /// Killing drivers that ZALLATRA has spawned, then the browsers it has spawned
            /// </summary>
            /// <param name="drivername"></param>
            void inKillDrivers(string drivername)
            {
                // Only driver processes whose command line contains the agent's driver folder
                // under the user's application data are killed, leaving drivers started by other
                // programs alone.
                var zallatraBase = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                         "Evdeza", "RPAAgent", "driver");

                var drivers = RPAUtils.FindProcessesByName(drivername + ".exe");
                if (drivers != null)
                {
                    logger.Info(loggername, $"Killing {drivers.Count} {drivername} processes");

                    foreach (var proc in drivers)
                    {
                        var cmdLine = RPAUtils.TryGetCommandLine(proc.Id);


                        if (cmdLine != null && cmdLine.Contains(zallatraBase))
                        {
                            // Child processes are killed before the driver so they are not left
                            // running once their parent is gone; failed kills are ignored.
                            var children = RPAUtils.GetChildProcesses(proc);
                            if (children != null)
                            {

                                foreach (var child in children)
                                {
                                    try
                                    {
                                        child.Kill();
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                            try
                            {
                                proc.Kill();
                            }
                            catch
                            {

                            }
                        }
                    }
                }
                inKillBrowsers();
            }
            /// <summary>
            /// Killing browser instances that ZALLATRA has spawned.
            /// </summary>
            void inKillBrowsers()
            {
                // Browser processes are killed only when their command line carries the agent's
                // marker, so a user's own browser windows stay open.
                if (this.browserName.IsNonNullNonEmpty())
                {
                    string? browserProcessName = "";
                    switch (this.browserName)
                    {
                        case "chrome":
                            browserProcessName = BrowserProcessName.Chrome;
                            break;
                        case "edge":
                            browserProcessName = BrowserProcessName.Edge;
                            break;
                        case "ulaa":
                            browserProcessName = BrowserProcessName.Ulaa;
                            break;
                    }

                    var browserProcess = RPAUtils.FindProcessesByName(browserProcessName);
                    if (browserProcess != null)
                    {
                        logger.Info(loggername, $"Killing {browserProcess.Count} {browserProcessName} processes");
                        foreach (var process in browserProcess)
                        {
                            string commandLine = RPAUtils.TryGetCommandLine(process.Id);
                            if (commandLine != null && commandLine.Contains("zohorpa"))
                            {
                                try
                                {
                                    process.Kill();
                                }
                                catch
                                {

                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Drops the manager's cached driver for the named browser so the next request builds a new
        /// one.
        /// </summary>
        private void ClearDriverInfo(string browserName)
        {
            string loggername = classname + ".ClearDriverInfo";
            logger.Entry(loggername);

            switch (browserName)
            {
                case "chrome":
                    WebDriverManager.GetInstance().chromeDriver = null;
                    break;
                case "firefox":
                    WebDriverManager.GetInstance().firefoxDriver = null;
                    break;
                case "edge":
                    WebDriverManager.GetInstance().edgeDriver = null;
                    break;
                case "ulaa":
                    WebDriverManager.GetInstance().ulaaDriver = null;
                    break;
            }
        }

        /// <summary>
        /// The manager's slot is cleared before browserName is reset, since the slot is chosen from
        /// that name. Paths, the headless flag and profileDataFolder are kept.
        /// </summary>
        public void Clear()
        {
            string loggername = classname + ".Clear";
            logger.Entry(loggername);
            if (this.browserName == Browser.Default)
            {
                ClearDriverInfo(WebDriverManager.GetInstance().GetSystemDefaultBrowser());
            }
            else
            {
                ClearDriverInfo(this.browserName);
            }
            this.driver = null;
            this.browserName = null;
            this.driverVersion = null;
            this.browserVersion = null;
        }
        /// <summary>
        /// Any difference between the stored version and the one installed now, including a null
        /// from either side, counts as an update.
        /// </summary>
        public bool IsBrowserUpdated()
        {
            string loggername = classname + ".IsBrowserUpdated";
            logger.Entry(loggername);
            string? version = WebDriverManager.GetInstance().GetBrowserVersion(this.browserName);
            if (this.browserVersion != version)
            {
                logger.Info(loggername, this.browserName + " updated, Current Version :" + this.browserVersion + " updated Version :" + version);
                return true;
            }
            else
            {
                logger.Info(loggername, this.browserName + " not updated, Current Version :" + version);
                return false;
            }
        }
        /// <summary>
        /// True only when the profile folder's lockfile exists and the manager reports it as
        /// locked; a missing lockfile means unlocked.
        /// </summary>
        public bool IsProfileLocked()
        {
            string lockPath = this.profileDataFolder + "\\lockfile";
            if (File.Exists(lockPath))
            {
                if (WebDriverManager.GetInstance().IsFileLocked(lockPath))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Browser names as stored in driverInfo and compared by the switches in this file; default
    /// stands for the system's default browser.
    /// </summary>
    public class Browser
    {
        public const string Chrome = "chrome";
        public const string Firefox = "firefox";
        public const string Edge = "edge";
        public const string Default = "default";
        public const string Ulaa = "ulaa";
    }
    /// <summary>
    /// Executable names passed to RPAUtils.FindProcessesByName when raising or killing browser
    /// windows.
    /// </summary>
    public class BrowserProcessName
    {
        public const string Chrome = "chrome.exe";
        public const string Firefox = "firefox.exe";
        public const string Edge = "msedge.exe";
        public const string Ulaa = "ulaa.exe";
    }
    /// <summary>
    /// String codes for opening a page in the same window, a new tab or a new window.
    /// </summary>
    public class BrowserOpenType
    {
        public const string sameWindow = "samewin";
        public const string newTab = "newtab";
        public const string newWindow = "newwindow";
    }
}
