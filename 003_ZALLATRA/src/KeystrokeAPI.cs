using System;
using System.Runtime.InteropServices;

namespace ZALLATRA
{
    /// <summary>
    /// Global low-level keyboard hook (WH_KEYBOARD_LL). Each key-down is handed to the callback as
    /// a PressedKey; when the callback sets BlockExecution the key is swallowed. The hook is
    /// serviced by the thread that created it, which must run a message loop.
    /// </summary>
    class KeystrokeAPI
    {
        private static RPALogger logger = RPALogger.GetLogger();
        static string className = "KeystrokeAPI";

        private const int WH_KEYBOARD_LL = 13;
        private const int HC_ACTION = 0;
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int VK_SHIFT = 0x10;
        private const int VK_CONTROL = 0x11;
        private const int VK_LWIN = 0x5B;
        private const int VK_RWIN = 0x5C;
        /// <summary>
        /// KBDLLHOOKSTRUCT.flags bit set while Alt is held.
        /// </summary>
        private const uint LLKHF_ALTDOWN = 0x20;

        private delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential)]
        private struct KBDLLHOOKSTRUCT
        {
            public uint vkCode;
            public uint scanCode;
            public uint flags;
            public uint time;
            public UIntPtr dwExtraInfo;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr GetModuleHandle(string lpModuleName);

        private IntPtr hookId = IntPtr.Zero;
        /// <summary>
        /// Held in a field so the delegate is not collected while Windows still calls it.
        /// </summary>
        private LowLevelKeyboardProc hookProc;
        private Action<PressedKey> keyPressedAction;

        public KeystrokeAPI()
        {
        }

        /// <summary>
        /// Installs the hook. Where user32/kernel32 do not exist (Mono on Linux) the failure is
        /// logged and no hook is installed, so the agent starts without hotkeys.
        /// </summary>
        public void CreateKeyboardHook(Action<PressedKey> keyPressed)
        {
            string methodName = className + ".CreateKeyboardHook";
            logger.Entry(methodName);
            keyPressedAction = keyPressed;
            hookProc = HookCallback;
            try
            {
                hookId = SetWindowsHookEx(WH_KEYBOARD_LL, hookProc, GetModuleHandle(null), 0);
                if (hookId == IntPtr.Zero)
                {
                    logger.Error(methodName, "SetWindowsHookEx failed, error " + Marshal.GetLastWin32Error());
                }
            }
            catch (DllNotFoundException ex)
            {
                logger.Error(methodName, "Keyboard hook is not available on this system: " + ex.Message);
            }
            catch (EntryPointNotFoundException ex)
            {
                logger.Error(methodName, "Keyboard hook is not available on this system: " + ex.Message);
            }
        }

        public void Unhook()
        {
            string methodName = className + ".Unhook";
            logger.Entry(methodName);
            if (hookId != IntPtr.Zero)
            {
                if (!UnhookWindowsHookEx(hookId))
                {
                    logger.Error(methodName, "UnhookWindowsHookEx failed, error " + Marshal.GetLastWin32Error());
                }
                hookId = IntPtr.Zero;
            }
        }

        private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // Only key-downs are reported; WM_SYSKEYDOWN is a key-down while Alt is held.
            if (nCode == HC_ACTION && (wParam == (IntPtr)WM_KEYDOWN || wParam == (IntPtr)WM_SYSKEYDOWN))
            {
                KBDLLHOOKSTRUCT keyInfo = (KBDLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(KBDLLHOOKSTRUCT));
                PressedKey pressedKey = new PressedKey()
                {
                    KeyCode = (KeyCode)keyInfo.vkCode,
                    ShiftPressed = IsKeyDown(VK_SHIFT),
                    CtrlPressed = IsKeyDown(VK_CONTROL),
                    AltPressed = (keyInfo.flags & LLKHF_ALTDOWN) != 0,
                    WinPressed = IsKeyDown(VK_LWIN) || IsKeyDown(VK_RWIN),
                };
                keyPressedAction?.Invoke(pressedKey);
                if (pressedKey.BlockExecution)
                {
                    // A nonzero result keeps the key from the rest of the hook chain and the
                    // target window.
                    return (IntPtr)1;
                }
            }
            return CallNextHookEx(hookId, nCode, wParam, lParam);
        }

        /// <summary>
        /// The high bit of GetAsyncKeyState is set while the key is down.
        /// </summary>
        private static bool IsKeyDown(int virtualKey)
        {
            return (GetAsyncKeyState(virtualKey) & 0x8000) != 0;
        }
    }
}
