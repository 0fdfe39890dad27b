namespace ZALLATRA
{
    /// <summary>
    /// How ZALLATRACommand.ReplaceText treats the text it is given.
    /// </summary>
    public enum ReplaceType
    {
        NotKeyring
    }
}
