/*
 * Five log levels, numbered 0 (DEBUG) to 4 (ERROR) by declaration order.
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
