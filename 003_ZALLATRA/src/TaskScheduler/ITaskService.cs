/*
 * An embedded COM interop view of the Task Scheduler service. Connect opens the session; after
 * that, GetFolder returns a folder by its path and NewTask creates an empty task definition.
 * TargetServer names the connected machine.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TaskScheduler
{
    [Guid("2FABA4C7-4DA9-4013-9697-20CC3FD40F85")]
    [ComImport]
    [TypeIdentifier]
    [DefaultMember("TargetServer")]
    public interface ITaskService
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ITaskFolder GetFolder([In] [MarshalAs(UnmanagedType.BStr)] string Path);

        /// <summary>
        /// The flags argument is reserved by the service; pass 0.
        /// </summary>
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ITaskDefinition NewTask([In] uint flags);

        /// <summary>
        /// Every argument is optional; omitted ones mean the local machine and the current user.
        /// </summary>
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Connect([In] [Optional] [MarshalAs(UnmanagedType.Struct)] object serverName, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object user, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object domain, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object password);

        [DispId(0)]
        string TargetServer { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
