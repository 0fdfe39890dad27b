using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    public enum ToggleState
    {
        ToggleState_Off = 0,
        ToggleState_On = 1,
        ToggleState_Indeterminate = 2
    }
}
