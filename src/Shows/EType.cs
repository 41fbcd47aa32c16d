namespace ZenriVel.DotNetShared.Shows;

/// <summary>
///     Playlist items type
/// </summary>
public enum EType
{
    /// <summary>
    ///     Playlist item wait
    /// </summary>
    WAIT = 1,

    /// <summary>
    ///     Playlist item file show
    /// </summary>
    FILESHOW
}
