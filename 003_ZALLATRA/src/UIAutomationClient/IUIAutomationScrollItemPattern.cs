using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    /// <summary>
    /// Scroll item pattern (UIA_ScrollItemPatternId): scrolls its container until the item is
    /// visible.
    /// </summary>
    [ComImport, Guid("B488300F-D015-4F19-9C29-BB595E3645EF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomationScrollItemPattern
    {
        void ScrollIntoView();
    }
}
