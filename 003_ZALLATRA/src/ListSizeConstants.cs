/*
 * Holds XPATH_LIST_SIZE, a fixed count of 15 for XPath lists.
 */
namespace ZALLATRA;

public struct ListSizeConstants
{
    public const int XPATH_LIST_SIZE = 15;
}
