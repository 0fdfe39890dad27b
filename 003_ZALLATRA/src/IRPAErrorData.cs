/*
 * Extends IRPAData with a settable ErrorResult for reporting failures.
 */
namespace ZALLATRA
{
    public interface IRPAErrorData : IRPAData
    {
        ErrorResult result { get; set; }
    }
}
