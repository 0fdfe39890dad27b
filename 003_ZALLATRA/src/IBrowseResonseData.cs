/*
 * Read-only identifiers carried with a browse response: type, workflow, zuid and agent.
 */
using System;

namespace ZALLATRA
{
    public interface IBrowseResonseData
    {
        String type { get; }
        String user_workflow_id { get; }
        String zuid { get; }
        String agent_id { get; }
    }
}
