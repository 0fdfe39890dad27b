using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    /// <summary>
    /// Toggle pattern (UIA_TogglePatternId) of check boxes and toggle buttons.
    /// </summary>
    [ComImport, Guid("94CF8058-9B8D-4AB9-8BFD-4CD0A33C8C70"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomationTogglePattern
    {
        void Toggle();

        ToggleState CurrentToggleState { get; }
        ToggleState CachedToggleState { get; }
    }
}
