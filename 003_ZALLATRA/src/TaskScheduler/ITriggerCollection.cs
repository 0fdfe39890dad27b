/*
 * An embedded interop view of a task's triggers that can be enumerated. Create adds a trigger of
 * the given type and returns it for configuration.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TaskScheduler
{
    [Guid("85DF5081-1B24-4F32-878A-D9D14DF4CB77")]
    [ComImport]
    [TypeIdentifier]
    [DefaultMember("Item")]
    public interface ITriggerCollection : IEnumerable
    {
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ITrigger Create([In] _TASK_TRIGGER_TYPE2 Type);
    }
}
