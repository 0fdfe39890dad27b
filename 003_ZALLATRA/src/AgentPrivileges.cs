/*
 * String labels for whether the agent runs elevated or non-elevated.
 */
namespace ZALLATRA
{
    public struct AgentPrivileges
    {
        public const string ELEVATED = "Elevated";
        public const string NON_ELEVATED = "Non-Elevated";
    }
}
