using System;
using System.Runtime.InteropServices;

namespace ZALLATRA
{
    /// <summary>
    /// user32/kernel32 calls used across the agent. The wrappers of the calls made while the agent
    /// starts (SendMessage from the forms, SetProcessDPIAware, SetThreadExecutionState) log and
    /// return when the Windows library is not there, so the start does not stop on it.
    /// </summary>
    internal static class NativeUtils
    {
        private static RPALogger logger = RPALogger.GetLogger();
        static string className = "NativeUtils";

        /// <summary>
        /// Message that sets a window's icon; wParam chooses the small (0) or big (1) icon.
        /// </summary>
        public const int WM_SETICON = 0x0080;

        [Flags]
        public enum EXECUTION_STATE : uint
        {
            ES_SYSTEM_REQUIRED = 0x00000001,
            ES_DISPLAY_REQUIRED = 0x00000002,
            ES_CONTINUOUS = 0x80000000
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessageNative(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "SetProcessDPIAware")]
        private static extern bool SetProcessDPIAwareNative();

        [DllImport("kernel32.dll", EntryPoint = "SetThreadExecutionState", SetLastError = true)]
        private static extern EXECUTION_STATE SetThreadExecutionStateNative(EXECUTION_STATE esFlags);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindowNative(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern IntPtr GetForegroundWindowNative();

        [DllImport("user32.dll")]
        public static extern bool SetCursorPos(int X, int Y);

        [DllImport("user32.dll")]
        public static extern void mouse_event(int dwFlags, int dx, int dy, int cButtons, int dwExtraInfo);

        [DllImport("user32.dll")]
        public static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "LoadLibraryW", SetLastError = true)]
        public static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// Milliseconds since the system started, wrapping after 49.7 days, as kernel32's
        /// GetTickCount. Environment.TickCount is that same counter, and it is read here so the
        /// many timing callers also work where kernel32 is not present.
        /// </summary>
        public static uint GetTickCount()
        {
            return (uint)Environment.TickCount;
        }

        public static IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, IntPtr lParam)
        {
            return SendMessage(hWnd, msg, (IntPtr)wParam, lParam);
        }

        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            string methodName = className + ".SendMessage";
            try
            {
                return SendMessageNative(hWnd, msg, wParam, lParam);
            }
            catch (DllNotFoundException ex)
            {
                logger.Error(methodName, ex.Message);
            }
            catch (EntryPointNotFoundException ex)
            {
                logger.Error(methodName, ex.Message);
            }
            return IntPtr.Zero;
        }

        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            string methodName = className + ".SetForegroundWindow";
            try
            {
                return SetForegroundWindowNative(hWnd);
            }
            catch (DllNotFoundException ex)
            {
                logger.Error(methodName, ex.Message);
            }
            catch (EntryPointNotFoundException ex)
            {
                logger.Error(methodName, ex.Message);
            }
            return false;
        }

        public static IntPtr GetForegroundWindow()
        {
            string methodName = className + ".GetForegroundWindow";
            try
            {
                return GetForegroundWindowNative();
            }
            catch (DllNotFoundException ex)
            {
                logger.Error(methodName, ex.Message);
            }
            catch (EntryPointNotFoundException ex)
            {
                logger.Error(methodName, ex.Message);
            }
            return IntPtr.Zero;
        }

        public static bool SetProcessDPIAware()
        {
            string methodName = className + ".SetProcessDPIAware";
            logger.Entry(methodName);
            try
            {
                return SetProcessDPIAwareNative();
            }
            catch (DllNotFoundException ex)
            {
                logger.Error(methodName, ex.Message);
            }
            catch (EntryPointNotFoundException ex)
            {
                logger.Error(methodName, ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns the previous state, or 0 when the call failed or is not available.
        /// </summary>
        public static EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags)
        {
            string methodName = className + ".SetThreadExecutionState";
            logger.Entry(methodName);
            try
            {
                return SetThreadExecutionStateNative(esFlags);
            }
            catch (DllNotFoundException ex)
            {
                logger.Error(methodName, ex.Message);
            }
            catch (EntryPointNotFoundException ex)
            {
                logger.Error(methodName, ex.Message);
            }
            return 0;
        }

        // Desktop automation (ZRPAUIA3Automation): windows of packaged apps, and memory of another
        // process for the date-time picker messages, whose pointer argument must lie in the
        // picker's own process.
        public const uint PROCESS_VM_OPERATION = 0x0008;
        public const uint PROCESS_VM_READ = 0x0010;
        public const uint PROCESS_VM_WRITE = 0x0020;
        public const uint MEM_COMMIT = 0x1000;
        public const uint MEM_RESERVE = 0x2000;
        public const uint MEM_RELEASE = 0x8000;
        public const uint PAGE_READWRITE = 0x04;

        public delegate bool EnumWindowsProc(IntPtr hWnd, ref WINDOWINFO lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, ref WINDOWINFO lParam);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr OpenProcess(uint dwDesiredAccess, [MarshalAs(UnmanagedType.Bool)] bool bInheritHandle, int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr VirtualAllocEx(IntPtr hProcess, IntPtr lpAddress, UIntPtr dwSize, uint flAllocationType, uint flProtect);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool VirtualFreeEx(IntPtr hProcess, IntPtr lpAddress, UIntPtr dwSize, uint dwFreeType);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool WriteProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, byte[] lpBuffer, UIntPtr nSize, out UIntPtr lpNumberOfBytesWritten);

        // Desktop steps, the highlight and the recorder (bringing an app to the front, mouse
        // clicks and keys).
        public const int SW_RESTORE = 9;
        public const int MOUSEEVENTF_LEFTDOWN = 0x0002;
        public const int MOUSEEVENTF_LEFTUP = 0x0004;
        public const int MOUSEEVENTF_RIGHTDOWN = 0x0008;
        public const int MOUSEEVENTF_RIGHTUP = 0x0010;
        public const int MOUSEEVENTF_MIDDLEDOWN = 0x0020;
        public const int MOUSEEVENTF_MIDDLEUP = 0x0040;
        public const int KEYEVENTF_KEYUP = 0x0002;

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();
    }

    /// <summary>
    /// Window message numbers, as named by the callers that use this class.
    /// </summary>
    internal static class Native
    {
        public const int WM_SETICON = NativeUtils.WM_SETICON;
    }

    /// <summary>
    /// wParam values of WM_SETICON.
    /// </summary>
    internal static class WPARAMS
    {
        public const int ICON_BIG = 1;
    }
}
