/*
 * A COM class for the Windows application activation manager. It launches a packaged app by its
 * app user model ID, either plainly, for file items or for a protocol, and returns the new process
 * ID through the out parameter.
 */
using System;
using System.Management;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Principal;


namespace ZALLATRA
{
    /// <summary>
    /// ComImport together with this class ID means that calling new creates the COM object, and the
    /// extern methods are then dispatched to that object.
    /// </summary>
    [ComImport, Guid("45BA127D-10A8-46EA-8AB7-56EA9078943C")] 
    class ApplicationActivationManager : IApplicationActivationManager
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern public IntPtr ActivateApplication([In] String appUserModelId, [In] String arguments, [In] ActivationManagerOptions options, out UInt32 processId);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern public IntPtr ActivateForFile([In] String appUserModelId, [In] IntPtr itemArray,
            [In] String verb, out UInt32 processId);

        [MethodImpl(MethodImplOptions.InternalCall)]
        extern public IntPtr ActivateForProtocol([In] String appUserModelId, [In] IntPtr itemArray, out UInt32 processId);
    };
}
