namespace ZALLATRA;

/// <summary>
/// Supported executable file architecture types
/// </summary>
public enum ArchType
{
    /// <summary>
    /// The explicit values are not contiguous, so members cannot serve as indexes or ranges.
    /// </summary>
    Native = 0x0, 
    I386 = 0x14c,
    Itanium = 0x200,
    x64 = 0x8664,
    arm = 0x1c0,
    arm64 = 0xAA64,
    x32 = 0x20
}
