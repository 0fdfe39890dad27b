using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    /// <summary>
    /// Text pattern (UIA_TextPatternId) of documents and rich edits; DocumentRange spans all of
    /// the text.
    /// </summary>
    [ComImport, Guid("32EBA289-3583-42C9-9C59-3B6D9A1E9B6A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomationTextPattern
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationTextRange RangeFromPoint([In] tagPOINT pt);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationTextRange RangeFromChild([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement child);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationTextRangeArray GetSelection();

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationTextRangeArray GetVisibleRanges();

        IUIAutomationTextRange DocumentRange { [return: MarshalAs(UnmanagedType.Interface)] get; }

        int SupportedTextSelection { get; }
    }
}
