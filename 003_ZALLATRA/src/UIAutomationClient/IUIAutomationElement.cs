using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    /// <summary>
    /// One UI Automation element (UIAutomationClient.h). Every method of the COM vtable is declared,
    /// in the order of the type library, because a call is dispatched by its slot. BOOL results are
    /// int (nonzero is true); enum results that this program does not read are int as well.
    /// </summary>
    [ComImport, Guid("D22108AA-8AC5-49A5-837B-37BBB3D7591E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomationElement
    {
        void SetFocus();

        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_INT)]
        int[] GetRuntimeId();

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement FindFirst([In] TreeScope scope, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCondition condition);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElementArray FindAll([In] TreeScope scope, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCondition condition);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement FindFirstBuildCache([In] TreeScope scope, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCondition condition, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCacheRequest cacheRequest);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElementArray FindAllBuildCache([In] TreeScope scope, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCondition condition, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCacheRequest cacheRequest);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement BuildUpdatedCache([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCacheRequest cacheRequest);

        [return: MarshalAs(UnmanagedType.Struct)]
        object GetCurrentPropertyValue([In] int propertyId);

        [return: MarshalAs(UnmanagedType.Struct)]
        object GetCurrentPropertyValueEx([In] int propertyId, [In] int ignoreDefaultValue);

        [return: MarshalAs(UnmanagedType.Struct)]
        object GetCachedPropertyValue([In] int propertyId);

        [return: MarshalAs(UnmanagedType.Struct)]
        object GetCachedPropertyValueEx([In] int propertyId, [In] int ignoreDefaultValue);

        IntPtr GetCurrentPatternAs([In] int patternId, [In] ref Guid riid);

        IntPtr GetCachedPatternAs([In] int patternId, [In] ref Guid riid);

        [return: MarshalAs(UnmanagedType.IUnknown)]
        object GetCurrentPattern([In] int patternId);

        [return: MarshalAs(UnmanagedType.IUnknown)]
        object GetCachedPattern([In] int patternId);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement GetCachedParent();

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElementArray GetCachedChildren();

        int CurrentProcessId { get; }
        int CurrentControlType { get; }
        string CurrentLocalizedControlType { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string CurrentName { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string CurrentAcceleratorKey { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string CurrentAccessKey { [return: MarshalAs(UnmanagedType.BStr)] get; }
        int CurrentHasKeyboardFocus { get; }
        int CurrentIsKeyboardFocusable { get; }
        int CurrentIsEnabled { get; }
        string CurrentAutomationId { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string CurrentClassName { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string CurrentHelpText { [return: MarshalAs(UnmanagedType.BStr)] get; }
        int CurrentCulture { get; }
        int CurrentIsControlElement { get; }
        int CurrentIsContentElement { get; }
        int CurrentIsPassword { get; }
        IntPtr CurrentNativeWindowHandle { get; }
        string CurrentItemType { [return: MarshalAs(UnmanagedType.BStr)] get; }
        int CurrentIsOffscreen { get; }
        int CurrentOrientation { get; }
        string CurrentFrameworkId { [return: MarshalAs(UnmanagedType.BStr)] get; }
        int CurrentIsRequiredForForm { get; }
        string CurrentItemStatus { [return: MarshalAs(UnmanagedType.BStr)] get; }
        tagRECT CurrentBoundingRectangle { get; }
        IUIAutomationElement CurrentLabeledBy { [return: MarshalAs(UnmanagedType.Interface)] get; }
        string CurrentAriaRole { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string CurrentAriaProperties { [return: MarshalAs(UnmanagedType.BStr)] get; }
        int CurrentIsDataValidForForm { get; }
        IUIAutomationElementArray CurrentControllerFor { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IUIAutomationElementArray CurrentDescribedBy { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IUIAutomationElementArray CurrentFlowsTo { [return: MarshalAs(UnmanagedType.Interface)] get; }
        string CurrentProviderDescription { [return: MarshalAs(UnmanagedType.BStr)] get; }

        int CachedProcessId { get; }
        int CachedControlType { get; }
        string CachedLocalizedControlType { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string CachedName { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string CachedAcceleratorKey { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string CachedAccessKey { [return: MarshalAs(UnmanagedType.BStr)] get; }
        int CachedHasKeyboardFocus { get; }
        int CachedIsKeyboardFocusable { get; }
        int CachedIsEnabled { get; }
        string CachedAutomationId { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string CachedClassName { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string CachedHelpText { [return: MarshalAs(UnmanagedType.BStr)] get; }
        int CachedCulture { get; }
        int CachedIsControlElement { get; }
        int CachedIsContentElement { get; }
        int CachedIsPassword { get; }
        IntPtr CachedNativeWindowHandle { get; }
        string CachedItemType { [return: MarshalAs(UnmanagedType.BStr)] get; }
        int CachedIsOffscreen { get; }
        int CachedOrientation { get; }
        string CachedFrameworkId { [return: MarshalAs(UnmanagedType.BStr)] get; }
        int CachedIsRequiredForForm { get; }
        string CachedItemStatus { [return: MarshalAs(UnmanagedType.BStr)] get; }
        tagRECT CachedBoundingRectangle { get; }
        IUIAutomationElement CachedLabeledBy { [return: MarshalAs(UnmanagedType.Interface)] get; }
        string CachedAriaRole { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string CachedAriaProperties { [return: MarshalAs(UnmanagedType.BStr)] get; }
        int CachedIsDataValidForForm { get; }
        IUIAutomationElementArray CachedControllerFor { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IUIAutomationElementArray CachedDescribedBy { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IUIAutomationElementArray CachedFlowsTo { [return: MarshalAs(UnmanagedType.Interface)] get; }
        string CachedProviderDescription { [return: MarshalAs(UnmanagedType.BStr)] get; }

        int GetClickablePoint(out tagPOINT clickable);
    }
}
