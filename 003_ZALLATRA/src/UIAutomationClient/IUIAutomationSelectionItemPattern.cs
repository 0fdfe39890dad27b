using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    /// <summary>
    /// Selection item pattern (UIA_SelectionItemPatternId) of radio buttons, list and tab items.
    /// </summary>
    [ComImport, Guid("A8EFA66A-0FDA-421A-9194-38021F3578EA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomationSelectionItemPattern
    {
        void Select();

        void AddToSelection();

        void RemoveFromSelection();

        int CurrentIsSelected { get; }
        IUIAutomationElement CurrentSelectionContainer { [return: MarshalAs(UnmanagedType.Interface)] get; }
        int CachedIsSelected { get; }
        IUIAutomationElement CachedSelectionContainer { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
