using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    /// <summary>
    /// Value pattern (UIA_ValuePatternId) of edits and other controls holding a text value.
    /// </summary>
    [ComImport, Guid("A94CD8B1-0844-4CD6-9D2D-640537AB39E9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomationValuePattern
    {
        void SetValue([In, MarshalAs(UnmanagedType.BStr)] string val);

        string CurrentValue { [return: MarshalAs(UnmanagedType.BStr)] get; }
        int CurrentIsReadOnly { get; }
        string CachedValue { [return: MarshalAs(UnmanagedType.BStr)] get; }
        int CachedIsReadOnly { get; }
    }
}
