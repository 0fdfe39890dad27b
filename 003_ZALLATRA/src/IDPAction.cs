namespace ZALLATRA
{
    /// <summary>
    /// The "action" field of an IDP upload; ToString gives the name the server reads.
    /// </summary>
    public enum IDPAction
    {
        extract_ai
    }
}
