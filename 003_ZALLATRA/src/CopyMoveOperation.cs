/*
 * Chooses whether a file operation copies or moves its source.
 */
namespace ZALLATRA;

public enum CopyMoveOperation
{
    Copy,
    Move
}
