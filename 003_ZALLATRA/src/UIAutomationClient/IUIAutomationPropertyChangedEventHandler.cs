using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    /// <summary>
    /// Client callback for property changes; here only a parameter type of IUIAutomation.
    /// </summary>
    [ComImport, Guid("40CD37D4-C756-4B0C-8C6F-BDDFEEB13B50"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomationPropertyChangedEventHandler
    {
        void HandlePropertyChangedEvent([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement sender, [In] int propertyId, [In, MarshalAs(UnmanagedType.Struct)] object newValue);
    }
}
