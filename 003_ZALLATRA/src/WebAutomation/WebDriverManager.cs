using Microsoft.Win32;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Edge;
using OpenQA.Selenium.Firefox;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace ZALLATRA.WebAutomation
{
    /// <summary>
    /// Finds the installed browsers and their versions, keeps a driver matching each browser
    /// version in the agent's driver folder, and starts the Selenium drivers the web tasks use.
    /// One driver is kept per browser and shared by the commands that ask for that browser.
    /// </summary>
    class WebDriverManager
    {
        private static RPALogger logger = RPALogger.GetLogger();
        static string className = "WebDriverManager";
        private static WebDriverManager instance;
        private static readonly object instanceLock = new object();
        private static readonly object downloadLock = new object();
        private static readonly object driversLock = new object();
        // Every driver this manager has started, with its browser, so that the crash handlers and
        // the exit path can quit them.
        private static readonly Dictionary<OpenQA.Selenium.WebDriver, string> openedDrivers = new Dictionary<OpenQA.Selenium.WebDriver, string>();

        private const string ProfileFolderName = "zohorpa";
        private const string GeckoDriverVersion = "0.34.0";

        public WebDriverInfo chromeDriver;
        public WebDriverInfo firefoxDriver;
        public WebDriverInfo edgeDriver;
        public WebDriverInfo ulaaDriver;

        private WebDriverManager()
        {
        }

        public static WebDriverManager GetInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new WebDriverManager();
                }
                return instance;
            }
        }

        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>
        /// Quits every driver this manager started, together with its browser, and clears the
        /// shared driver slots. Never throws: it runs from the crash handlers and the exit path.
        /// </summary>
        public static void QuitAllWebdriversOpened()
        {
            string loggername = className + ".QuitAllWebdriversOpened";
            try
            {
                logger.Entry(loggername);
                List<OpenQA.Selenium.WebDriver> drivers;
                lock (driversLock)
                {
                    drivers = new List<OpenQA.Selenium.WebDriver>(openedDrivers.Keys);
                    openedDrivers.Clear();
                }
                logger.Info(loggername, "Drivers to quit:" + drivers.Count);
                foreach (OpenQA.Selenium.WebDriver driver in drivers)
                {
                    try
                    {
                        driver.Quit();
                    }
                    catch (Exception ex)
                    {
                        logger.Exception(loggername, ex);
                    }
                }
                if (instance != null)
                {
                    instance.chromeDriver = null;
                    instance.firefoxDriver = null;
                    instance.edgeDriver = null;
                    instance.ulaaDriver = null;
                }
            }
            catch (Exception ex)
            {
                try
                {
                    logger.Exception(loggername, ex);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The browser that opens http links for the user: chrome, edge, firefox or ulaa. On
        /// Windows it is read from the http URL association; without one, Edge, which Windows
        /// always has. Elsewhere it is chrome (Chromium).
        /// </summary>
        public string GetSystemDefaultBrowser()
        {
            string loggername = className + ".GetSystemDefaultBrowser";
            logger.Entry(loggername);
            if (!IsWindows)
            {
                return Browser.Chrome;
            }
            string progId = null;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
                {
                    progId = key?.GetValue("ProgId") as string;
                }
            }
            catch (Exception ex)
            {
                logger.Exception(loggername, ex);
            }
            logger.Info(loggername, "Default browser ProgId:" + progId);
            string browser = Browser.Edge;
            if (progId != null)
            {
                string id = progId.ToLowerInvariant();
                if (id.Contains("ulaa"))
                {
                    browser = Browser.Ulaa;
                }
                else if (id.StartsWith("chromehtml") || id.Contains("chrome"))
                {
                    browser = Browser.Chrome;
                }
                else if (id.StartsWith("firefox"))
                {
                    browser = Browser.Firefox;
                }
                else if (id.StartsWith("msedge") || id.Contains("edge"))
                {
                    browser = Browser.Edge;
                }
            }
            return browser;
        }

        /// <summary>
        /// The installed version of the browser, such as "124.0.6367.91", or null when the browser
        /// is not installed.
        /// </summary>
        public string GetBrowserVersion(string browser)
        {
            string loggername = className + ".GetBrowserVersion";
            logger.Entry(loggername);
            try
            {
                if (browser == Browser.Default)
                {
                    browser = GetSystemDefaultBrowser();
                }
                string browserPath = GetBrowserPath(browser);
                if (browserPath == null)
                {
                    logger.Info(loggername, "Browser not found:" + browser);
                    return null;
                }
                string versionText;
                if (IsWindows)
                {
                    versionText = FileVersionInfo.GetVersionInfo(browserPath).ProductVersion;
                }
                else
                {
                    versionText = RunAndReadOutput(browserPath, "--version");
                }
                Match match = Regex.Match(versionText ?? "", @"\d+(\.\d+)+");
                if (match.Success)
                {
                    return match.Value;
                }
                logger.Info(loggername, "Unable to read version of:" + browserPath);
            }
            catch (Exception ex)
            {
                logger.Exception(loggername, ex);
            }
            return null;
        }

        /// <summary>
        /// Makes sure a driver for the installed version of the browser is present, downloading it
        /// into the browser's driver folder (one folder per browser version) when it is missing.
        /// A driver installed by the system (/usr/bin) is used as it is.
        /// </summary>
        public void DownloadWebdriver(string browser)
        {
            string loggername = className + ".DownloadWebdriver";
            logger.Entry(loggername);
            if (browser == Browser.Default || string.IsNullOrEmpty(browser))
            {
                browser = GetSystemDefaultBrowser();
            }
            if (GetSystemDriverPath(browser) != null)
            {
                return;
            }
            string browserVersion = GetBrowserVersion(browser);
            if (browserVersion == null)
            {
                throw new BrowserNotInstalledException("Unable to get Browser version or Browser not installed");
            }
            string driverFolder = ToLocalPath(RPAUtils.GetDriverFolderBasePath(browser) + "\\" + browserVersion);
            string driverFile = Path.Combine(driverFolder, DriverFileName(browser));
            lock (downloadLock)
            {
                if (File.Exists(driverFile))
                {
                    return;
                }
                string url = GetDriverDownloadUrl(browser, browserVersion);
                logger.Info(loggername, "Downloading driver for " + browser + " " + browserVersion + " from " + url);
                Directory.CreateDirectory(driverFolder);
                string archive = Path.Combine(driverFolder, "driver_download" + (url.EndsWith(".tar.gz") ? ".tar.gz" : ".zip"));
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.DownloadFile(url, archive);
                    }
                    ExtractDriver(archive, DriverFileName(browser), driverFile);
                }
                finally
                {
                    try
                    {
                        File.Delete(archive);
                    }
                    catch
                    {
                    }
                }
                if (!File.Exists(driverFile))
                {
                    throw new Exception("Unable to download Web Driver for " + browser);
                }
                if (!IsWindows)
                {
                    RunAndReadOutput("chmod", "+x \"" + driverFile + "\"");
                }
                logger.Info(loggername, "Driver ready:" + driverFile);
            }
        }

        /// <summary>
        /// True when another process holds the file open, for example a browser profile's
        /// lockfile while that browser runs.
        /// </summary>
        public bool IsFileLocked(string filePath)
        {
            try
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
            }
            catch (FileNotFoundException)
            {
                return false;
            }
            catch (DirectoryNotFoundException)
            {
                return false;
            }
            catch (IOException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The driver for the browser ("default" is the system default browser). A running driver
        /// of that browser in the same mode is reused; otherwise a new one is started with the
        /// agent's own browser profile. Throws BrowserNotInstalledException when the browser is
        /// missing.
        /// </summary>
        public WebDriverInfo GetDriver(string browser, ZALLATRACommand rpaCommand, bool isHeadLess)
        {
            string loggername = className + ".GetDriver";
            logger.Entry(loggername);
            if (string.IsNullOrEmpty(browser))
            {
                browser = Browser.Default;
            }
            string browserToUse = browser == Browser.Default ? GetSystemDefaultBrowser() : browser;

            WebDriverInfo existing = GetDriverSlot(browserToUse);
            if (existing != null)
            {
                if (existing.driver != null && existing.isHeadLess == isHeadLess && IsDriverAlive(existing.driver))
                {
                    logger.Info(loggername, "Reusing running driver of " + browserToUse);
                    return existing;
                }
                logger.Info(loggername, "Driver of " + browserToUse + " is not usable, starting a new one");
                SetDriverSlot(browserToUse, null);
            }
            // The browser profile takes one browser at a time, so a driver of this browser that was
            // let go (the slot cleared for a restart) is quit before the new one starts.
            List<OpenQA.Selenium.WebDriver> previousDrivers = new List<OpenQA.Selenium.WebDriver>();
            lock (driversLock)
            {
                foreach (KeyValuePair<OpenQA.Selenium.WebDriver, string> opened in openedDrivers)
                {
                    if (opened.Value == browserToUse)
                    {
                        previousDrivers.Add(opened.Key);
                    }
                }
            }
            foreach (OpenQA.Selenium.WebDriver previousDriver in previousDrivers)
            {
                QuitDriver(previousDriver);
            }

            WebDriverInfo driverInfo = new WebDriverInfo(browser);
            if (browser == Browser.Default)
            {
                // The driver folder is the one of the browser that really runs.
                driverInfo.baseDriverPath = RPAUtils.GetDriverFolderBasePath(browserToUse);
                driverInfo.driverPath = driverInfo.baseDriverPath + "\\" + driverInfo.browserVersion;
            }
            driverInfo.isHeadLess = isHeadLess;

            string driverFile = GetSystemDriverPath(browserToUse);
            if (driverFile == null)
            {
                driverFile = Path.Combine(ToLocalPath(driverInfo.driverPath), DriverFileName(browserToUse));
                if (!File.Exists(driverFile))
                {
                    DownloadWebdriver(browserToUse);
                }
            }
            logger.Info(loggername, "Driver:" + driverFile + " headless:" + isHeadLess);
            string driverFolder = Path.GetDirectoryName(driverFile);
            string driverFileName = Path.GetFileName(driverFile);
            string browserPath = GetBrowserPath(browserToUse);

            ZALLATRAAutomation automation = ZALLATRAAutomation.GetInstance();
            OpenQA.Selenium.WebDriver driver;
            if (browserToUse == Browser.Firefox)
            {
                FirefoxDriverService service = FirefoxDriverService.CreateDefaultService(driverFolder, driverFileName);
                service.HideCommandPromptWindow = true;
                FirefoxOptions options = new FirefoxOptions();
                if (browserPath != null)
                {
                    options.BinaryLocation = browserPath;
                }
                if (isHeadLess)
                {
                    options.AddArgument("-headless");
                }
                driver = new FirefoxDriver(service, options);
            }
            else
            {
                driverInfo.profileDataFolder = Path.Combine(ToLocalPath(driverInfo.baseDriverPath), ProfileFolderName);
                Directory.CreateDirectory(driverInfo.profileDataFolder);
                List<string> arguments = new List<string>();
                arguments.Add("--user-data-dir=" + driverInfo.profileDataFolder);
                if (isHeadLess)
                {
                    arguments.Add("--headless=new");
                }
                // A session that could not be created before is retried with the GPU disabled.
                if (automation.webdriverSessionNotCreated)
                {
                    arguments.Add("--disable-gpu");
                    automation.gpuDisabledInWebdriverOptions = true;
                }
                // Chromium refuses to start as root with its sandbox on.
                if (!IsWindows && Environment.UserName == "root")
                {
                    arguments.Add("--no-sandbox");
                }
                if (browserToUse == Browser.Edge)
                {
                    EdgeDriverService service = EdgeDriverService.CreateDefaultService(driverFolder, driverFileName);
                    service.HideCommandPromptWindow = true;
                    EdgeOptions options = new EdgeOptions();
                    if (browserPath != null)
                    {
                        options.BinaryLocation = browserPath;
                    }
                    options.AddArguments(arguments);
                    driver = new EdgeDriver(service, options);
                }
                else
                {
                    // Chrome and Ulaa (Chromium based) both run with chromedriver.
                    ChromeDriverService service = ChromeDriverService.CreateDefaultService(driverFolder, driverFileName);
                    service.HideCommandPromptWindow = true;
                    ChromeOptions options = new ChromeOptions();
                    if (browserPath != null)
                    {
                        options.BinaryLocation = browserPath;
                    }
                    options.AddArguments(arguments);
                    driver = new ChromeDriver(service, options);
                }
            }
            lock (driversLock)
            {
                openedDrivers[driver] = browserToUse;
            }
            driverInfo.driver = driver;
            SetDriverSlot(browserToUse, driverInfo);
            logger.Info(loggername, "Driver started for " + browserToUse + " " + driverInfo.browserVersion);
            return driverInfo;
        }

        private WebDriverInfo GetDriverSlot(string browser)
        {
            switch (browser)
            {
                case Browser.Chrome:
                    return chromeDriver;
                case Browser.Firefox:
                    return firefoxDriver;
                case Browser.Edge:
                    return edgeDriver;
                case Browser.Ulaa:
                    return ulaaDriver;
            }
            return null;
        }

        private void SetDriverSlot(string browser, WebDriverInfo driverInfo)
        {
            switch (browser)
            {
                case Browser.Chrome:
                    chromeDriver = driverInfo;
                    break;
                case Browser.Firefox:
                    firefoxDriver = driverInfo;
                    break;
                case Browser.Edge:
                    edgeDriver = driverInfo;
                    break;
                case Browser.Ulaa:
                    ulaaDriver = driverInfo;
                    break;
            }
        }

        private static bool IsDriverAlive(OpenQA.Selenium.WebDriver driver)
        {
            try
            {
                return driver.WindowHandles.Count > 0;
            }
            catch
            {
                return false;
            }
        }

        private static void QuitDriver(OpenQA.Selenium.WebDriver driver)
        {
            if (driver == null)
            {
                return;
            }
            lock (driversLock)
            {
                openedDrivers.Remove(driver);
            }
            try
            {
                driver.Quit();
            }
            catch (Exception ex)
            {
                logger.Exception(className + ".QuitDriver", ex);
            }
        }

        private static string DriverFileName(string browser)
        {
            string name;
            switch (browser)
            {
                case Browser.Firefox:
                    name = "geckodriver";
                    break;
                case Browser.Edge:
                    name = "msedgedriver";
                    break;
                default:
                    name = "chromedriver";
                    break;
            }
            return IsWindows ? name + ".exe" : name;
        }

        /// <summary>
        /// A driver installed by the system package manager, such as Debian's
        /// /usr/bin/chromedriver, or null.
        /// </summary>
        private static string GetSystemDriverPath(string browser)
        {
            if (IsWindows || browser == Browser.Ulaa)
            {
                return null;
            }
            string path = Path.Combine("/usr/bin", DriverFileName(browser));
            return File.Exists(path) ? path : null;
        }

        /// <summary>
        /// The browser's executable: on Windows from the App Paths registration of its exe (user,
        /// then machine, then 32-bit view), elsewhere from the usual /usr/bin names.
        /// </summary>
        private static string GetBrowserPath(string browser)
        {
            if (IsWindows)
            {
                string exeName;
                switch (browser)
                {
                    case Browser.Chrome:
                        exeName = BrowserProcessName.Chrome;
                        break;
                    case Browser.Firefox:
                        exeName = BrowserProcessName.Firefox;
                        break;
                    case Browser.Edge:
                        exeName = BrowserProcessName.Edge;
                        break;
                    case Browser.Ulaa:
                        exeName = BrowserProcessName.Ulaa;
                        break;
                    default:
                        return null;
                }
                string subKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + exeName;
                string[] keys = new string[] { subKey, subKey, @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\App Paths\" + exeName };
                RegistryKey[] roots = new RegistryKey[] { Registry.CurrentUser, Registry.LocalMachine, Registry.LocalMachine };
                for (int i = 0; i < keys.Length; i++)
                {
                    try
                    {
                        using (RegistryKey key = roots[i].OpenSubKey(keys[i]))
                        {
                            string path = (key?.GetValue("") as string)?.Trim('"');
                            if (!string.IsNullOrEmpty(path) && File.Exists(path))
                            {
                                return path;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Exception(className + ".GetBrowserPath", ex);
                    }
                }
                return null;
            }
            string[] names;
            switch (browser)
            {
                case Browser.Chrome:
                    names = new string[] { "chromium", "chromium-browser", "google-chrome", "google-chrome-stable" };
                    break;
                case Browser.Firefox:
                    names = new string[] { "firefox", "firefox-esr" };
                    break;
                case Browser.Edge:
                    names = new string[] { "microsoft-edge", "microsoft-edge-stable" };
                    break;
                default:
                    return null;
            }
            foreach (string name in names)
            {
                string path = Path.Combine("/usr/bin", name);
                if (File.Exists(path))
                {
                    return path;
                }
            }
            return null;
        }

        /// <summary>
        /// Where the driver matching the browser version is published: Chrome for Testing from
        /// version 115 on (chromedriver.storage.googleapis.com before it), Microsoft's Edge
        /// driver site, and geckodriver's releases for Firefox.
        /// </summary>
        private static string GetDriverDownloadUrl(string browser, string browserVersion)
        {
            bool is64 = Environment.Is64BitOperatingSystem;
            if (browser == Browser.Firefox)
            {
                string platform = IsWindows ? (is64 ? "win64" : "win32") : "linux64";
                string extension = IsWindows ? ".zip" : ".tar.gz";
                return "https://github.com/mozilla/geckodriver/releases/download/v" + GeckoDriverVersion + "/geckodriver-v" + GeckoDriverVersion + "-" + platform + extension;
            }
            if (browser == Browser.Edge)
            {
                string platform = IsWindows ? (is64 ? "win64" : "win32") : "linux64";
                return "https://msedgedriver.microsoft.com/" + browserVersion + "/edgedriver_" + platform + ".zip";
            }
            // Chrome and Ulaa: the latest driver of the browser's major.minor.build.
            string[] parts = browserVersion.Split('.');
            string build = parts.Length >= 3 ? parts[0] + "." + parts[1] + "." + parts[2] : browserVersion;
            int major = int.Parse(parts[0]);
            using (WebClient client = new WebClient())
            {
                if (major >= 115)
                {
                    string platform = IsWindows ? (is64 ? "win64" : "win32") : "linux64";
                    string driverVersion = client.DownloadString("https://googlechromelabs.github.io/chrome-for-testing/LATEST_RELEASE_" + build).Trim();
                    return "https://storage.googleapis.com/chrome-for-testing-public/" + driverVersion + "/" + platform + "/chromedriver-" + platform + ".zip";
                }
                else
                {
                    string platform = IsWindows ? "win32" : "linux64";
                    string driverVersion = client.DownloadString("https://chromedriver.storage.googleapis.com/LATEST_RELEASE_" + build).Trim();
                    return "https://chromedriver.storage.googleapis.com/" + driverVersion + "/chromedriver_" + platform + ".zip";
                }
            }
        }

        /// <summary>
        /// Takes the driver executable out of the downloaded archive, wherever it sits inside.
        /// </summary>
        private static void ExtractDriver(string archive, string driverFileName, string driverFile)
        {
            if (archive.EndsWith(".tar.gz"))
            {
                using (FileStream file = File.OpenRead(archive))
                using (ICSharpCode.SharpZipLib.GZip.GZipInputStream gzip = new ICSharpCode.SharpZipLib.GZip.GZipInputStream(file))
                using (ICSharpCode.SharpZipLib.Tar.TarInputStream tar = new ICSharpCode.SharpZipLib.Tar.TarInputStream(gzip, System.Text.Encoding.UTF8))
                {
                    ICSharpCode.SharpZipLib.Tar.TarEntry entry;
                    while ((entry = tar.GetNextEntry()) != null)
                    {
                        if (!entry.IsDirectory && Path.GetFileName(entry.Name) == driverFileName)
                        {
                            using (FileStream output = File.Create(driverFile))
                            {
                                tar.CopyEntryContents(output);
                            }
                            return;
                        }
                    }
                }
                return;
            }
            using (ICSharpCode.SharpZipLib.Zip.ZipFile zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(archive))
            {
                foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry entry in zip)
                {
                    if (entry.IsFile && Path.GetFileName(entry.Name) == driverFileName)
                    {
                        using (Stream input = zip.GetInputStream(entry))
                        using (FileStream output = File.Create(driverFile))
                        {
                            input.CopyTo(output);
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// A path handed to another program must use this system's separators; the agent's own
        /// paths are built with backslashes.
        /// </summary>
        private static string ToLocalPath(string path)
        {
            return IsWindows ? path : path.Replace('\\', '/');
        }

        private static string RunAndReadOutput(string fileName, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.CreateNoWindow = true;
            using (Process process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit(10000);
                return output;
            }
        }
    }
}
