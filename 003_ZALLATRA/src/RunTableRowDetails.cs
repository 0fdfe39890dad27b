/*
 * Carries the values of one run row: session id, run contract message, run status, batch number,
 * and error code and message.
 */
namespace ZALLATRA
{
    public class RunTableRowDetails
    {
        public long sessionId { get; set; }
        public DMSMessage runContract { get; set; }
        public RunCommandStatus runStatus { get; set; }
        public int batchNo { get; set; }
        public ErrorCode errorCode { get; set; }
        public string errorMsg { get; set; }
        public RunTableRowDetails()
        {

        }
    }
}
