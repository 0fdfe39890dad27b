/*
 * Log levels, valued 0 for DEBUG up to 4 for ERROR.
 */
namespace ZALLATRA
{
    enum LogLevel
    {
        DEBUG,
        CALL,
        INFO,
        WARNING,
        ERROR
    }
}
