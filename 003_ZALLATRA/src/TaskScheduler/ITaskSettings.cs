/*
 * An embedded interop view of a task's settings, covering the policy for overlapping runs and
 * whether the task may start on battery power.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TaskScheduler
{
    [Guid("8FD4711D-2D02-4C8C-87E3-EFF699DE127E")]
    [ComImport]
    [TypeIdentifier]
    public interface ITaskSettings
    {
        [DispId(6)]
        _TASK_INSTANCES_POLICY MultipleInstances { [DispId(6), MethodImpl(MethodImplOptions.InternalCall)] get; [param: In] [MethodImpl(MethodImplOptions.InternalCall)] [DispId(6)] set; }

        /// <summary>
        /// When true, the task is blocked from starting while the machine runs on battery power.
        /// </summary>
        [DispId(8)]
        bool DisallowStartIfOnBatteries { [DispId(8), MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(8)] [param: In] set; }
    }
}
