/*
 * Upgrade reply with a success flag. Meta starts as a new, non-null UpgradeMeta.
 */
namespace ZALLATRA;

public class UpgradeResponse
{
    public bool success { get; set; }

    public UpgradeMeta meta { get; set; } = new();
}
