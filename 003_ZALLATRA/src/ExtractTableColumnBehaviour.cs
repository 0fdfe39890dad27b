/*
 * String choices for table extraction: include the given columns, exclude them, or take all.
 */
namespace ZALLATRA;

public struct ExtractTableColumnBehaviour
{
	public const string include = "include";
	public const string exclude = "exclude";
	public const string all = "all";
}
