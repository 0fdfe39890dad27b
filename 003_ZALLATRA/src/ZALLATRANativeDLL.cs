/*
 * Loads a native hook library at runtime, binds its installhook, SetCallback and UnHook exports to
 * managed delegates, and offers wrappers to install and remove the hook. All state is static and
 * shared. EnsureDllLoaded fills the three delegates under a lock and sets _dllLoaded only after
 * every step succeeds, and CallInstallHook triggers that load on demand. callbackDelegate must be
 * assigned before the first load, because loading passes it to SetCallback; if it is null, the
 * load fails, the failure is logged, and _dllLoaded stays false.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

#nullable enable

namespace ZALLATRA
{
    internal class ZALLATRANativeDLL
    {
        public delegate int Callback(int type, int x, int y);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate bool InstallHookDelegate();

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate void SetCallbackDelegate(IntPtr callbackFn);

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate bool UnHookDelegate();

        private static readonly string className = "ZALLATRANativeDLL";

        private static RPALogger logger = RPALogger.GetLogger();

        /// <summary>
        /// Set to true only at the end of a successful EnsureDllLoaded. Once it is true, later
        /// EnsureDllLoaded calls return without reloading, and CallInstallHook and CallUnHook check
        /// it before calling native code.
        /// </summary>
        public static bool _dllLoaded = false;

        private static readonly object _dllSync = new object();

        public static InstallHookDelegate? _installHook = null;
        public static SetCallbackDelegate? _setCallback = null;
        public static UnHookDelegate? _unHook = null;

        private static Callback? _callbackDelegate = null;
        public static Callback? callbackDelegate = null;

        private ZALLATRANativeDLL()
        {
        }

        /// <summary>
        /// Loads the library on first use. If loading failed, it logs and returns without throwing,
        /// but a FALSE result from installhook is raised to the caller as
        /// InvalidOperationException.
        /// </summary>
        public static void CallInstallHook()
        {
            string methodName = className + ".CallInstallHook";
            EnsureDllLoaded();
            if (!_dllLoaded)
            {
                logger.Error(methodName, "ZALLATRANativeModule DLL is not loaded.");
                return;
            }

            if (_installHook == null)
                throw new InvalidOperationException("ZALLATRANativeModule DLL not loaded or export 'installhook' missing");

            bool success = _installHook();
            if (!success)
                throw new InvalidOperationException("installhook returned FALSE (hook not installed).");
        }

        /// <summary>
        /// Checks only that the SetCallback export is bound, not _dllLoaded, which lets
        /// EnsureDllLoaded call it before marking the load complete.
        /// </summary>
        public static void CallSetCallback(Callback callback)
        {
            string methodName = className + ".CallSetCallback";
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));

            if (_setCallback == null)
                throw new InvalidOperationException("ZALLATRANativeModule DLL not loaded or export 'SetCallback' missing");

            // Keep a reference so GC doesn't collect the delegate while native dll uses it
            _callbackDelegate = callback;

            // Get function pointer and call native dll's SetCallback
            _setCallback(Marshal.GetFunctionPointerForDelegate(_callbackDelegate));
        }

        /// <summary>
        /// Unlike CallInstallHook, this never loads the library and never lets the hook call throw.
        /// A missing library, a missing export or a FALSE result is only logged.
        /// </summary>
        public static void CallUnHook()
        {
            string methodName = className + ".CallUnHook";
            if (!_dllLoaded)
            {
                logger.Error(methodName, "ZALLATRANativeModule DLL is not loaded.");
                return;
            }

            if (_unHook == null)
            {
                logger.Error(methodName, "ZALLATRANativeModule DLL not loaded or export 'UnHook' missing");
                return;
            }
            try
            {
                bool success = _unHook();
                if (!success)
                    throw new InvalidOperationException("unHook returned FALSE (hook not installed).");
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
        }

        /// <summary>
        /// A missing export throws EntryPointNotFoundException, which aborts the whole load in
        /// EnsureDllLoaded. All three exports must therefore exist for the library to count as
        /// loaded.
        /// </summary>
        private static T GetDelegateForExport<T>(IntPtr module, string exportName) where T : Delegate
        {
            string methodName = className + ".GetDelegateForExport";
            IntPtr proc = NativeUtils.GetProcAddress(module, exportName);
            if (proc == IntPtr.Zero)
                throw new EntryPointNotFoundException($"Export '{exportName}' not found in ZALLATRANativeModule DLL");

            return Marshal.GetDelegateForFunctionPointer<T>(proc);
        }

        public static void EnsureDllLoaded()
        {
            string methodName = className + ".EnsureDllLoaded";
            logger.Entry(methodName);

            // The lock serializes concurrent first calls, so the library is loaded and the
            // callback registered once; the _dllLoaded check inside it lets later callers return
            // immediately.
            lock (_dllSync)
            {
                try
                {
                    if (_dllLoaded)
                        return;

                    string dllFilePath = RPAUtils.GetZALLATRANativeDLLPath();
                    if (!File.Exists(dllFilePath))
                        throw new FileNotFoundException("ZALLATRANativeModule DLL not found", dllFilePath);

                    IntPtr module = NativeUtils.LoadLibrary(dllFilePath);
                    if (module == IntPtr.Zero)
                        throw new Win32Exception(Marshal.GetLastWin32Error(), "Failed to load ZALLATRANativeModule DLL");

                    _installHook = GetDelegateForExport<InstallHookDelegate>(module, "installhook");
                    _setCallback = GetDelegateForExport<SetCallbackDelegate>(module, "SetCallback");
                    _unHook = GetDelegateForExport<UnHookDelegate>(module, "UnHook");

                    CallSetCallback(callbackDelegate!);

                    logger.Info(methodName, $"All ZALLATRANativeModule dll delegates are loaded successfully.");
                    _dllLoaded = true;
                }
                catch (Exception ex)
                {
                    // Any failure is logged and the user is shown a help tip instead of the
                    // exception propagating. _dllLoaded stays false, so the next call attempts the
                    // full load again.
                    logger.Exception(methodName, ex);
                    ZALLATRAAutomation.GetInstance().ShowNativeDLLIssueHelptip();
                }
            }
        }
    }
}
