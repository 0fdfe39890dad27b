/*
 * Named agent error codes, held as numeric strings rather than integers.
 */
namespace ZALLATRA
{
    public struct AgentErrorCode
    {
        public const string INTERNAL_ERROR = "6500";
        public const string AGENT_ALREADY_REGISTERED = "6519";
        public const string AGENT_NOT_FOUND = "6520";
    }
}
