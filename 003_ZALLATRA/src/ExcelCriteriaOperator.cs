namespace ZALLATRA
{
    /// <summary>
    /// and starts at 1, so or is 2. The value 0 is not a named member.
    /// </summary>
    public enum ExcelCriteriaOperator
    {
        and = 1, or  //same as XlAutoFilterOperator
    }
}
