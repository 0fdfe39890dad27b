using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    /// <summary>
    /// Selection pattern (UIA_SelectionPatternId) of list boxes, combo boxes and other containers
    /// of selectable items.
    /// </summary>
    [ComImport, Guid("5ED5202E-B2AC-47A6-B638-4B0BF140D78E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomationSelectionPattern
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElementArray GetCurrentSelection();

        int CurrentCanSelectMultiple { get; }
        int CurrentIsSelectionRequired { get; }

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElementArray GetCachedSelection();

        int CachedCanSelectMultiple { get; }
        int CachedIsSelectionRequired { get; }
    }
}
