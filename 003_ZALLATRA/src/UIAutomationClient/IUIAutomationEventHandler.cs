using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    /// <summary>
    /// Client callback for automation events; here only a parameter type of IUIAutomation.
    /// </summary>
    [ComImport, Guid("146C3C17-F12E-4E22-8C27-F894B9B79C69"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomationEventHandler
    {
        void HandleAutomationEvent([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement sender, [In] int eventId);
    }
}
