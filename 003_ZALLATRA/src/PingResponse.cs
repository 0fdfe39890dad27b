/*
 * Ping reply with a success flag. Meta starts as a new PingMeta instead of null.
 */
namespace ZALLATRA;

public class PingResponse
{
    public bool success { get; set; }
    public PingMeta meta { get; set; } = new();
}
