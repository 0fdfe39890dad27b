using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    /// <summary>
    /// Client callback for changes of the element tree; here only a parameter type of
    /// IUIAutomation. changeType is a StructureChangeType value (0 ChildAdded to 5
    /// ChildrenReordered).
    /// </summary>
    [ComImport, Guid("E81D1B4E-11C5-42F8-9754-E7036C79F054"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomationStructureChangedEventHandler
    {
        void HandleStructureChangedEvent([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement sender, [In] int changeType, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_INT)] int[] runtimeId);
    }
}
