/*
 * Declares COM interop types for the Windows Task Scheduler service. Creating TaskScheduler yields
 * a TaskSchedulerClass object used as ITaskService. Connect must be called on it before GetFolder
 * returns an ITaskFolder. That folder's GetTasks returns an IRegisteredTaskCollection, which
 * foreach walks as IRegisteredTask items. Each interface declares a small set of members bound by
 * DispId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace TaskScheduler
{
    /// <summary>
    /// Declaring the interface with CoClass lets `new TaskScheduler()` compile: it creates
    /// TaskSchedulerClass and returns its ITaskService interface.
    /// </summary>
    [ComImport, Guid("2FABA4C7-4DA9-4013-9697-20CC3FD40F85")]
    [CoClass(typeof(TaskSchedulerClass))]
    public interface TaskScheduler : ITaskService
    {
    }

    [ComImport, Guid("0F87369F-A4E5-4CFC-BD3E-73E6154572DD")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ITaskService))]
    public class TaskSchedulerClass
    {
    }

    [ComImport, Guid("F5BC8FC5-536D-4F77-B852-FBC1356FDEB6")]
    public interface ITaskDefinition
    {
    }

    public enum _TASK_ENUM_FLAGS
    {
        /// <summary>
        /// Passing 1 makes GetTasks include hidden tasks in the enumeration.
        /// </summary>
        TASK_ENUM_HIDDEN = 1
    }

    [ComImport]
    [Guid("9C86F320-DEE3-4DD1-B972-A303F26B061E")]
    [TypeIdentifier]
    [DefaultMember("Path")]
    public interface IRegisteredTask
    {
        [DispId(1)] 
        string Name { [return: MarshalAs(UnmanagedType.BStr)] [DispId(1)] get; }
        [DispId(0)] 
        string Path { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0)] get; }

    }

    [ComImport]
    [TypeIdentifier]
    [DefaultMember("Item")]
    [Guid("86627EB4-42A7-41E4-A4D9-AC33A72F2D52")]
    public interface IRegisteredTaskCollection : IEnumerable
    {
        /// <summary>
        /// The custom marshaler turns the COM enumerator exposed under DISPID_NEWENUM (-4) into a
        /// .NET IEnumerator, which is what lets foreach walk the collection.
        /// </summary>
        [return:MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [DispId(-4)]
        new IEnumerator GetEnumerator();
    }

    [ComImport]
    [Guid("8CFAC062-A080-4C15-9A88-AA7C2AF80DFC")]
    [TypeIdentifier]
    [DefaultMember("Path")]
    public interface ITaskFolder
    {
        [DispId(0)] 
        string Path { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0)] get; }

        [DispId(8)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IRegisteredTaskCollection GetTasks([In] int flags);
    }

    [ComImport]
    [Guid("2FABA4C7-4DA9-4013-9697-20CC3FD40F85")]
    [TypeIdentifier]
    [DefaultMember("TargetServer")]
    public interface ITaskService
    {
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ITaskFolder GetFolder([In][MarshalAs(UnmanagedType.BStr)] string Path);

        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ITaskDefinition NewTask([In] uint flags);

        /// <summary>
        /// All four arguments are optional VARIANTs; calling with none connects to the local
        /// machine as the current user.
        /// </summary>
        [DispId(4)]
        void Connect([In, Optional, MarshalAs(UnmanagedType.Struct)] object serverName, [In, Optional, MarshalAs(UnmanagedType.Struct)] object user, [In, Optional, MarshalAs(UnmanagedType.Struct)] object domain, [In, Optional, MarshalAs(UnmanagedType.Struct)] object password);

        [DispId(0)]
        string TargetServer { [return: MarshalAs(UnmanagedType.BStr)][DispId(0)] get;}
    }
}
