namespace ZenriVel.DotNetShared.SDCards;

/// <summary>
///     Present between shows state enum
/// </summary>
public enum SDBetweenShows
{
    /// <summary>
    /// SD card behaviour between shows.
    /// </summary>
    NoneOrInvalid,

    On,

    Off,

    Filler
}
