using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    /// <summary>
    /// The UI Automation 3 coclass (Windows 8 and later). new creates the COM object; it is used
    /// through IUIAutomation, which the object answers to QueryInterface.
    /// </summary>
    [ComImport, Guid("E22AD333-B25F-460C-83D0-0581107395C9"), ClassInterface(ClassInterfaceType.None)]
    public class CUIAutomation8
    {
    }
}
