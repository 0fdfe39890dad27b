using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    /// <summary>
    /// Text ranges returned by IUIAutomationTextPattern.GetSelection and GetVisibleRanges.
    /// </summary>
    [ComImport, Guid("CE4AE76A-E717-4C98-81EA-47371D028EB6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomationTextRangeArray
    {
        int Length { get; }

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationTextRange GetElement([In] int index);
    }
}
