namespace ZALLATRA
{
    /// <summary>
    /// Operation names sent as the opr of a response; ToString gives the name the server reads.
    /// </summary>
    public enum ZAActionOpr
    {
        CONFIG
    }
}
