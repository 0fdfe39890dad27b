/*
 * Integer response codes for the DMS connection. The value 6520 for AGENT_NOT_FOUND matches the
 * string code in AgentErrorCode.
 */
namespace ZALLATRA
{
    enum DMSConnectionResponseCode
    {
        RECONNECT_PRIMARYDC = -1,
        AUTHENTICATION_FAILURE = -5,
        AGENT_KEY_EMPTY = -2,
        RECONNECTION = -11,
        DOS_BLOCK = 660,
        SERVICE_DOWN = 670,
        CONNECTION_MSG = 0,
        AGENT_DISABLED = 6502,
        AGENT_NOT_FOUND = 6520,
        INCORRECT_AGENT_KEY = 6521,
        AGENT_NOT_REGISTERED = 6525
    }
    
}
