using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TaskScheduler
{
    /// <summary>
    /// Embedded COM interop type for a folder of the Task Scheduler tree, returned by
    /// ITaskService.GetFolder. No member is called in this program, so none is declared.
    /// </summary>
    [Guid("8CFAC062-A080-4C15-9A88-AA7C2AF80DFC")]
    [ComImport]
    [TypeIdentifier]
    public interface ITaskFolder
    {
    }
}
