using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    /// <summary>
    /// Expand/collapse pattern (UIA_ExpandCollapsePatternId) of combo boxes, tree items and menus.
    /// </summary>
    [ComImport, Guid("619BE086-1F4E-4EE4-BAFA-210128738730"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomationExpandCollapsePattern
    {
        void Expand();

        void Collapse();

        ExpandCollapseState CurrentExpandCollapseState { get; }
        ExpandCollapseState CachedExpandCollapseState { get; }
    }
}
