using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TaskScheduler
{
    /// <summary>
    /// Embedded COM interop type for one trigger of a task, returned by ITriggerCollection.Create.
    /// No member is called in this program, so none is declared.
    /// </summary>
    [Guid("09941815-EA89-4B5B-89E0-2A773801FAC3")]
    [ComImport]
    [TypeIdentifier]
    public interface ITrigger
    {
    }
}
