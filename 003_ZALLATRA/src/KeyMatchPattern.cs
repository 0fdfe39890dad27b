/*
 * How key text is matched, numbered from 1; no member is 0, so a default value matches no member.
 */
namespace ZALLATRA
{
    public enum KeyMatchPattern
    {
        contains = 1, starts = 2, ends = 3, exact = 4
    }
}
