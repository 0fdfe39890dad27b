using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TaskScheduler
{
    /// <summary>
    /// Embedded COM interop type for a task definition, returned by ITaskService.NewTask. No member
    /// is called in this program, so none is declared.
    /// </summary>
    [Guid("F5BC8FC5-536D-4F77-B852-FBC1356FDEB6")]
    [ComImport]
    [TypeIdentifier]
    public interface ITaskDefinition
    {
    }
}
