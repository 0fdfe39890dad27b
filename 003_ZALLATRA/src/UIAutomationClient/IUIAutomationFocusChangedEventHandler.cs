using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    /// <summary>
    /// Implemented by the client (FocusChangedEventHandler) and registered through
    /// IUIAutomation.AddFocusChangedEventHandler; UI Automation calls it when the focus moves.
    /// </summary>
    [ComImport, Guid("C270F6B5-5C69-4290-9745-7A7F97169468"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomationFocusChangedEventHandler
    {
        void HandleFocusChangedEvent([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement sender);
    }
}
