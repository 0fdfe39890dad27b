/*
 * Two outcomes of a configuration step: confirmed or cancelled.
 */
namespace ZALLATRA
{
    public enum IDPConfigResult
    {
        confirmed,
        cancelled
    }
}
