/*
 * Base data contract holding a settable dms_unique_id.
 */
using System;

namespace ZALLATRA
{
    public interface IRPAData
    {
        String dms_unique_id { get; set; }
    }
}
