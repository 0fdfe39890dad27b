// Stand-in for Microsoft Excel's interop assembly: compile-time facade of Range only (see ExcelFacade.csproj).
// The full Range interface is declared in ../Interop.vb.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    [ComImport]
    [Guid("00020846-0000-0000-C000-000000000046")]
    public interface Range
    {
    }
}
