using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    /// <summary>
    /// A span of text of a text pattern. The methods are declared in vtable order through
    /// GetText; the later slots (Move, selection, scrolling, GetChildren) are not called and are
    /// left out, which leaves the declared slots unchanged. Enum parameters are int.
    /// </summary>
    [ComImport, Guid("A543CC6A-F4AE-494B-8239-C814481187A8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomationTextRange
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationTextRange Clone();

        int Compare([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationTextRange range);

        int CompareEndpoints([In] int srcEndPoint, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationTextRange range, [In] int targetEndPoint);

        void ExpandToEnclosingUnit([In] int textUnit);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationTextRange FindAttribute([In] int attr, [In, MarshalAs(UnmanagedType.Struct)] object val, [In] int backward);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationTextRange FindText([In, MarshalAs(UnmanagedType.BStr)] string text, [In] int backward, [In] int ignoreCase);

        [return: MarshalAs(UnmanagedType.Struct)]
        object GetAttributeValue([In] int attr);

        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]
        double[] GetBoundingRectangles();

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement GetEnclosingElement();

        /// <summary>
        /// maxLength -1 gives the whole text.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetText([In] int maxLength);
    }
}
