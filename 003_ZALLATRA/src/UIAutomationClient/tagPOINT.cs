using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    /// <summary>
    /// Win32 POINT in screen pixels; passed by value to ElementFromPoint.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct tagPOINT
    {
        public int x;
        public int y;
    }
}
