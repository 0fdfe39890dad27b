using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    /// <summary>
    /// Walks the element tree in one view (control, content or raw). A method returns null when
    /// there is no such relative, e.g. the parent of the desktop root.
    /// </summary>
    [ComImport, Guid("4042C624-389C-4AFC-A630-9DF854A541FC"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUIAutomationTreeWalker
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement GetParentElement([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement element);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement GetFirstChildElement([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement element);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement GetLastChildElement([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement element);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement GetNextSiblingElement([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement element);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement GetPreviousSiblingElement([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement element);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement NormalizeElement([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement element);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement GetParentElementBuildCache([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement element, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCacheRequest cacheRequest);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement GetFirstChildElementBuildCache([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement element, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCacheRequest cacheRequest);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement GetLastChildElementBuildCache([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement element, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCacheRequest cacheRequest);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement GetNextSiblingElementBuildCache([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement element, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCacheRequest cacheRequest);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement GetPreviousSiblingElementBuildCache([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement element, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCacheRequest cacheRequest);

        [return: MarshalAs(UnmanagedType.Interface)]
        IUIAutomationElement NormalizeElementBuildCache([In, MarshalAs(UnmanagedType.Interface)] IUIAutomationElement element, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCacheRequest cacheRequest);

        IUIAutomationCondition Condition { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
