using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    public enum PropertyConditionFlags
    {
        PropertyConditionFlags_None = 0,
        PropertyConditionFlags_IgnoreCase = 1
    }
}
