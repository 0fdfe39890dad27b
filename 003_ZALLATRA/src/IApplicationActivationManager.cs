using System;
using System.Runtime.InteropServices;

namespace ZALLATRA
{
    /// <summary>
    /// COM interface of the shell's ApplicationActivationManager (shobjidl_core.h), which starts
    /// packaged (MSIX/UWP) apps by their AppUserModelID. The three methods follow IUnknown in this
    /// order; the strings are LPCWSTR. Each returns the HRESULT as it is (PreserveSig), so the
    /// caller checks it instead of catching a COMException.
    /// </summary>
    [ComImport, Guid("2e941141-7f97-4756-ba1d-9decde894a3d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IApplicationActivationManager
    {
        /// <summary>
        /// Starts the app for the Launch contract, passing arguments to it; processId receives the
        /// id of the process that serves it.
        /// </summary>
        [PreserveSig]
        IntPtr ActivateApplication([In, MarshalAs(UnmanagedType.LPWStr)] String appUserModelId, [In, MarshalAs(UnmanagedType.LPWStr)] String arguments, [In] ActivationManagerOptions options, [Out] out UInt32 processId);

        /// <summary>
        /// itemArray is an IShellItemArray pointer of the files to open with the given verb.
        /// </summary>
        [PreserveSig]
        IntPtr ActivateForFile([In, MarshalAs(UnmanagedType.LPWStr)] String appUserModelId, [In] IntPtr itemArray, [In, MarshalAs(UnmanagedType.LPWStr)] String verb, [Out] out UInt32 processId);

        /// <summary>
        /// itemArray is an IShellItemArray pointer of the URIs to hand to the app.
        /// </summary>
        [PreserveSig]
        IntPtr ActivateForProtocol([In, MarshalAs(UnmanagedType.LPWStr)] String appUserModelId, [In] IntPtr itemArray, [Out] out UInt32 processId);
    }
}
