using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    /// <summary>
    /// Result of FindAll: Length elements, read one at a time by index from 0.
    /// </summary>
    [ComImport, Guid("14314595-B4BC-4055-95F2-58F2E42C9855"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomationElementArray
    {
        int Length { get; }

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement GetElement([In] int index);
    }
}
