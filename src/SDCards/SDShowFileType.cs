namespace ZenriVel.DotNetShared.SDCards;

/// <summary>
///     Type of show file
/// </summary>
public enum SDShowFileType
{
    /// <summary>
    /// Starts at 1; 0 is not a valid show file type.
    /// </summary>
    Main = 1,
    Start,
    Filler
}
