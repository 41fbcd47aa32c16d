namespace ZenriVel.DotNetShared.Shows;

/// <summary>
///     Interface to Show configuration
/// </summary>
public interface IShow
{
    /// <summary>
    /// Playlists played in each phase of a show.
    /// </summary>
    IPlaylist Startup { get; }

    IPlaylist Shutdown { get; }

    IPlaylist Main { get; }

    IPlaylist Musical { get; }

    IPlaylist Background { get; set; }

    /// <summary>
    /// Groups that respond to triggers during a show.
    /// </summary>
    List<InteractiveGroup> InteractiveGroups { get; }

    /// <summary>
    ///     Used on playback
    /// </summary>
    ShowStartupType StartupType { get; set; }

    /// <summary>
    ///     If StartupType is trigger then must set trigger value
    /// </summary>
    Trigger StartupTrigger { get; set; }

    /// <summary>
    ///     Set to store in memory prior to playback.
    /// </summary>
    /// <value>
    ///     <c>true</c> if [preload sequences]; otherwise, <c>false</c>.
    /// </value>
    bool PreloadSequences { get; set; }

    /// <summary>
    ///     How to stop playback
    /// </summary>
    /// <value>
    ///     The stop option.
    /// </value>
    StopOption StopOption { get; set; }

    /// <summary>
    /// Text form of the show.
    /// </summary>
    string ToText();
    /// <summary>
    /// Compares contents rather than identity.
    /// </summary>
    bool HasSameContents(IShow other);
}
