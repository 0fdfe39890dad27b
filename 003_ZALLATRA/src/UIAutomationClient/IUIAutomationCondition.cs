using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    /// <summary>
    /// Base of all search conditions; the COM interface has no methods of its own. Conditions are
    /// made by the IUIAutomation.Create*Condition methods.
    /// </summary>
    [ComImport, Guid("352FFBA8-0973-437C-A61F-F64CAFD81DF9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomationCondition
    {
    }
}
