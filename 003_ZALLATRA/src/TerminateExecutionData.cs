/*
 * Termination request that names a dms_unique_id and applies one status to a list of transaction
 * ids.
 */
using System.Collections.Generic;

namespace ZALLATRA
{
    public  class TerminateExecutionData : IRPAData
    {
        public TerminationData data { get; set; }
        public string dms_unique_id { get; set; }
    }

    public class TerminationData
    {
        public List<string> trans_id { get; set; }
        public string status { get; set; }
    }
}
