using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    /// <summary>
    /// Entry object of the UI Automation client API (UIAutomationClient.h), obtained from the
    /// CUIAutomation8 coclass. The methods are declared in vtable order from the first slot after
    /// IUnknown through RemoveAllEventHandlers; the later slots (proxy factories, IAccessible
    /// conversion) are not called and are left out, which leaves the declared slots unchanged.
    /// </summary>
    [ComImport, Guid("30CBE57D-D9D0-452A-AB13-7AC5AC4825EE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomation
    {
        int CompareElements([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement el1, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement el2);

        int CompareRuntimeIds([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_INT)] int[] runtimeId1, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_INT)] int[] runtimeId2);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement GetRootElement();

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement ElementFromHandle([In] IntPtr hwnd);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement ElementFromPoint([In] tagPOINT pt);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement GetFocusedElement();

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement GetRootElementBuildCache([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCacheRequest cacheRequest);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement ElementFromHandleBuildCache([In] IntPtr hwnd, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCacheRequest cacheRequest);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement ElementFromPointBuildCache([In] tagPOINT pt, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCacheRequest cacheRequest);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement GetFocusedElementBuildCache([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCacheRequest cacheRequest);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationTreeWalker CreateTreeWalker([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCondition pCondition);

        IUIAutomationTreeWalker ControlViewWalker { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IUIAutomationTreeWalker ContentViewWalker { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IUIAutomationTreeWalker RawViewWalker { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IUIAutomationCondition RawViewCondition { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IUIAutomationCondition ControlViewCondition { [return: MarshalAs(UnmanagedType.Interface)] get; }
        IUIAutomationCondition ContentViewCondition { [return: MarshalAs(UnmanagedType.Interface)] get; }

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationCacheRequest CreateCacheRequest();

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationCondition CreateTrueCondition();

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationCondition CreateFalseCondition();

        /// <summary>
        /// value is passed as a VARIANT: a boxed int gives VT_I4 (control type ids, process ids), a
        /// string gives VT_BSTR (names, automation ids, class names).
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationCondition CreatePropertyCondition([In] int propertyId, [In, MarshalAs(UnmanagedType.Struct)] object value);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationCondition CreatePropertyConditionEx([In] int propertyId, [In, MarshalAs(UnmanagedType.Struct)] object value, [In] PropertyConditionFlags flags);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationCondition CreateAndCondition([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCondition condition1, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCondition condition2);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationCondition CreateAndConditionFromArray([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN)] IUIAutomationCondition[] conditions);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationCondition CreateAndConditionFromNativeArray([In] IntPtr conditions, [In] int conditionCount);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationCondition CreateOrCondition([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCondition condition1, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCondition condition2);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationCondition CreateOrConditionFromArray([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN)] IUIAutomationCondition[] conditions);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationCondition CreateOrConditionFromNativeArray([In] IntPtr conditions, [In] int conditionCount);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationCondition CreateNotCondition([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCondition condition);

        void AddAutomationEventHandler([In] int eventId, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement element, [In] TreeScope scope, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCacheRequest cacheRequest, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationEventHandler handler);

        void RemoveAutomationEventHandler([In] int eventId, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement element, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationEventHandler handler);

        void AddPropertyChangedEventHandlerNativeArray([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement element, [In] TreeScope scope, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCacheRequest cacheRequest, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationPropertyChangedEventHandler handler, [In] IntPtr propertyArray, [In] int propertyCount);

        void AddPropertyChangedEventHandler([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement element, [In] TreeScope scope, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCacheRequest cacheRequest, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationPropertyChangedEventHandler handler, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_INT)] int[] propertyArray);

        void RemovePropertyChangedEventHandler([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement element, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationPropertyChangedEventHandler handler);

        void AddStructureChangedEventHandler([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement element, [In] TreeScope scope, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCacheRequest cacheRequest, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationStructureChangedEventHandler handler);

        void RemoveStructureChangedEventHandler([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement element, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationStructureChangedEventHandler handler);

        /// <summary>
        /// cacheRequest may be null. The handler is called on a UI Automation worker thread.
        /// </summary>
        void AddFocusChangedEventHandler([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCacheRequest cacheRequest, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationFocusChangedEventHandler handler);

        void RemoveFocusChangedEventHandler([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationFocusChangedEventHandler handler);

        void RemoveAllEventHandlers();
    }
}
