using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;

namespace ZALLATRA
{
    /// <summary>
    /// Processes, apps and windows: packaged-app ids (AppUserModelID) and paths of processes, the
    /// start of a packaged app, the taskbar, and process lookups for the web drivers. The window
    /// and app calls are Windows-only (user32, kernel32, the shell's activation manager); where
    /// they are missing they log and return an empty result. Command lines and child processes
    /// come from /proc where it exists and from WMI otherwise.
    /// </summary>
    static partial class RPAUtils
    {
        private const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
        private const int ERROR_SUCCESS = 0;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        private const string TASKBAR_WINDOW_CLASS = "Shell_TrayWnd";
        /// <summary>
        /// Host process of packaged (UWP) app windows; the app's own process owns a child window.
        /// </summary>
        private const string APPLICATION_FRAME_HOST = "ApplicationFrameHost";
        private const string APPS_FOLDER_PREFIX = @"shell:AppsFolder\";
        private const string PROC_FOLDER = "/proc";

        [StructLayout(LayoutKind.Sequential)]
        private struct NATIVE_RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowRect(IntPtr hWnd, out NATIVE_RECT lpRect);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint dwDesiredAccess, [MarshalAs(UnmanagedType.Bool)] bool bInheritHandle, int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "QueryFullProcessImageNameW", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool QueryFullProcessImageName(IntPtr hProcess, uint dwFlags, StringBuilder lpExeName, ref uint lpdwSize);

        /// <summary>
        /// Windows 8 and later. Returns ERROR_SUCCESS, ERROR_INSUFFICIENT_BUFFER (length then holds
        /// the size needed, with the terminating null) or APPMODEL_ERROR_NO_APPLICATION for a
        /// process that is not a packaged app.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetApplicationUserModelId(IntPtr hProcess, ref uint applicationUserModelIdLength, StringBuilder applicationUserModelId);

        /// <summary>
        /// The AppUserModelID of a packaged app's process, or the empty string for another process;
        /// appPath gets the process's executable.
        /// </summary>
        public static string GetAppIdOrPathByPid(int pid, out string appPath)
        {
            string methodName = className + ".GetAppIdOrPathByPid";
            logger.Entry(methodName);
            appPath = null;
            string appId = string.Empty;
            try
            {
                IntPtr processHandle = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, pid);
                if (processHandle == IntPtr.Zero)
                {
                    logger.Error(methodName, string.Format("OpenProcess failed for pid {0}, error {1}", pid, Marshal.GetLastWin32Error()));
                    return appId;
                }
                try
                {
                    uint pathSize = 1024;
                    StringBuilder pathBuilder = new StringBuilder((int)pathSize);
                    if (QueryFullProcessImageName(processHandle, 0, pathBuilder, ref pathSize))
                    {
                        appPath = pathBuilder.ToString();
                    }
                    uint idLength = 0;
                    int result = GetApplicationUserModelId(processHandle, ref idLength, null);
                    if (result == ERROR_INSUFFICIENT_BUFFER)
                    {
                        StringBuilder idBuilder = new StringBuilder((int)idLength);
                        if (GetApplicationUserModelId(processHandle, ref idLength, idBuilder) == ERROR_SUCCESS)
                        {
                            appId = idBuilder.ToString();
                        }
                    }
                }
                finally
                {
                    CloseHandle(processHandle);
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                logger.Error(methodName, ex.Message);
                try
                {
                    appPath = Process.GetProcessById(pid).MainModule.FileName;
                }
                catch (Exception inner)
                {
                    logger.Exception(methodName, inner);
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            return appId;
        }

        /// <summary>
        /// GetAppIdOrPathByPid for the process of the foreground window. A packaged app's window
        /// belongs to ApplicationFrameHost, so the process of its child window that is not the
        /// host's is taken.
        /// </summary>
        public static string GetAppIdOrAppPathOfForgroundApp(out string appPath)
        {
            string methodName = className + ".GetAppIdOrAppPathOfForgroundApp";
            logger.Entry(methodName);
            appPath = null;
            try
            {
                IntPtr foregroundWindow = NativeUtils.GetForegroundWindow();
                uint pid;
                GetWindowThreadProcessId(foregroundWindow, out pid);
                if (pid == 0)
                {
                    return null;
                }
                string processName = null;
                try
                {
                    processName = Process.GetProcessById((int)pid).ProcessName;
                }
                catch (ArgumentException)
                {
                    // The process ended meanwhile.
                }
                if (APPLICATION_FRAME_HOST.Equals(processName, StringComparison.OrdinalIgnoreCase))
                {
                    uint hostPid = pid;
                    EnumChildWindows(foregroundWindow, (childWindow, lParam) =>
                    {
                        uint childPid;
                        GetWindowThreadProcessId(childWindow, out childPid);
                        if (childPid != 0 && childPid != hostPid)
                        {
                            pid = childPid;
                            return false;
                        }
                        return true;
                    }, IntPtr.Zero);
                }
                return GetAppIdOrPathByPid((int)pid, out appPath);
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            return null;
        }

        /// <summary>
        /// An app id may come as "shell:AppsFolder\&lt;AppUserModelID&gt;"; the id alone is returned.
        /// </summary>
        public static string RemoveAppIdPrefix(string appId)
        {
            if (appId != null && appId.StartsWith(APPS_FOLDER_PREFIX, StringComparison.OrdinalIgnoreCase))
            {
                return appId.Substring(APPS_FOLDER_PREFIX.Length);
            }
            return appId;
        }

        /// <summary>
        /// Starts the packaged app appDetails.appIdOrAppPath (an AppUserModelID) with
        /// appDetails.args through the shell's ApplicationActivationManager; returns its process
        /// id, or 0 when it did not start.
        /// </summary>
        public static int StartAppFromAppId(AppDetails appDetails)
        {
            string methodName = className + ".StartAppFromAppId";
            logger.Entry(methodName);
            try
            {
                IApplicationActivationManager activationManager = (IApplicationActivationManager)new ApplicationActivationManager();
                uint processId;
                IntPtr hresult = activationManager.ActivateApplication(RemoveAppIdPrefix(appDetails.appIdOrAppPath), appDetails.args, ActivationManagerOptions.None, out processId);
                if (hresult != IntPtr.Zero)
                {
                    logger.Error(methodName, string.Format("ActivateApplication failed with HRESULT 0x{0:X8}", hresult.ToInt64()));
                    return 0;
                }
                return (int)processId;
            }
            catch (DllNotFoundException ex)
            {
                // No COM here (ole32, as under Mono), so no MSIX activation: the package's
                // executable, named as the package, is started from PATH with the same argument.
                logger.Info(methodName, ex.Message + "; starting the package's executable from PATH");
                try
                {
                    string exe = RemoveAppIdPrefix(appDetails.appIdOrAppPath).Split('_')[0];
                    return Process.Start(new ProcessStartInfo(exe, appDetails.args) { UseShellExecute = false }).Id;
                }
                catch (Exception startEx)
                {
                    logger.Exception(methodName, startEx);
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            return 0;
        }

        /// <summary>
        /// The taskbar's screen rectangle; empty when it cannot be read.
        /// </summary>
        public static RECT ReadTaskBarRect()
        {
            string methodName = className + ".ReadTaskBarRect";
            logger.Entry(methodName);
            try
            {
                IntPtr taskbar = FindWindow(TASKBAR_WINDOW_CLASS, null);
                NATIVE_RECT rect;
                if (taskbar != IntPtr.Zero && GetWindowRect(taskbar, out rect))
                {
                    return new RECT { X = rect.Left, Y = rect.Top, Width = rect.Right - rect.Left, Height = rect.Bottom - rect.Top };
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            return RECT.ZeroRECT();
        }

        /// <summary>
        /// False for an empty taskbar rectangle.
        /// </summary>
        public static bool IsMouseInTaskbar(int x, int y, RECT taskbarRect)
        {
            if (taskbarRect.Width <= 0 || taskbarRect.Height <= 0)
            {
                return false;
            }
            return x >= taskbarRect.X && x <= taskbarRect.X + taskbarRect.Width
                && y >= taskbarRect.Y && y <= taskbarRect.Y + taskbarRect.Height;
        }

        /// <summary>
        /// The running processes of a program, named with or without ".exe".
        /// </summary>
        public static List<Process> FindProcessesByName(string processName)
        {
            string methodName = className + ".FindProcessesByName";
            logger.Entry(methodName);
            try
            {
                string name = processName ?? string.Empty;
                if (name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                {
                    name = name.Substring(0, name.Length - ".exe".Length);
                }
                return Process.GetProcessesByName(name).ToList();
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            return new List<Process>();
        }

        /// <summary>
        /// The processes whose parent is the given one.
        /// </summary>
        public static List<Process> GetChildProcesses(Process parent)
        {
            string methodName = className + ".GetChildProcesses";
            logger.Entry(methodName);
            List<Process> children = new List<Process>();
            try
            {
                foreach (int childPid in GetChildProcessIds(parent.Id))
                {
                    try
                    {
                        children.Add(Process.GetProcessById(childPid));
                    }
                    catch (ArgumentException)
                    {
                        // The child ended meanwhile.
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            return children;
        }

        /// <summary>
        /// The command line the process was started with, or null when it cannot be read.
        /// </summary>
        public static string TryGetCommandLine(int pid)
        {
            string methodName = className + ".TryGetCommandLine";
            try
            {
                string cmdlineFile = PROC_FOLDER + "/" + pid + "/cmdline";
                if (File.Exists(cmdlineFile))
                {
                    // The arguments are separated by NUL characters.
                    return Encoding.UTF8.GetString(File.ReadAllBytes(cmdlineFile)).Replace('\0', ' ').Trim();
                }
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + pid))
                {
                    using (ManagementObjectCollection results = searcher.Get())
                    {
                        foreach (ManagementBaseObject result in results)
                        {
                            return result["CommandLine"]?.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            return null;
        }

        private static List<int> GetChildProcessIds(int parentPid)
        {
            List<int> childPids = new List<int>();
            if (Directory.Exists(PROC_FOLDER))
            {
                foreach (string processFolder in Directory.GetDirectories(PROC_FOLDER))
                {
                    int pid;
                    if (!int.TryParse(Path.GetFileName(processFolder), out pid))
                    {
                        continue;
                    }
                    try
                    {
                        // "pid (name) state ppid ...": the name may hold spaces, so the fields are
                        // counted after the last ')'.
                        string stat = File.ReadAllText(Path.Combine(processFolder, "stat"));
                        string[] fields = stat.Substring(stat.LastIndexOf(')') + 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        int ppid;
                        if (fields.Length > 1 && int.TryParse(fields[1], out ppid) && ppid == parentPid)
                        {
                            childPids.Add(pid);
                        }
                    }
                    catch (IOException)
                    {
                        // The process ended meanwhile.
                    }
                }
                return childPids;
            }
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT ProcessId FROM Win32_Process WHERE ParentProcessId = " + parentPid))
            {
                using (ManagementObjectCollection results = searcher.Get())
                {
                    foreach (ManagementBaseObject result in results)
                    {
                        childPids.Add(Convert.ToInt32(result["ProcessId"]));
                    }
                }
            }
            return childPids;
        }
    }
}
