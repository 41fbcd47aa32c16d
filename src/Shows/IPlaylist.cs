// ReSharper disable UnusedMemberInSuper.Global

namespace ZenriVel.DotNetShared.Shows;

/// <summary>
///     Playlist configuration
/// </summary>
public interface IPlaylist
{
    /// <summary>
    ///     Playlist type start, main, end
    /// </summary>
    Playlist.PLAYLIST_TYPE PlaylistType { get; set; }

    /// <summary>
    ///     Animation type
    /// </summary>
    Playlist.ANIMATION_TYPE AnimationType { get; set; }

    /// <summary>
    ///     Musical type
    /// </summary>
    Playlist.MUSICAL_TYPE MusicalType { get; set; }

    /// <summary>
    ///     Gets or sets the delay.
    /// </summary>
    /// <value>The delay.</value>
    TimeSpan Delay { get; set; }

    /// <summary>
    ///     After this list is complete, play this file and its logic.
    /// </summary>
    /// <value>
    ///     The cleanup.
    /// </value>
    FilenameTimecode? Cleanup { get; set; }

    /// <summary>
    ///     Number of files in the playlist
    /// </summary>
    int Count { get; }

    /// <summary>
    ///     At the end of the playlist, should all lights be set to off?
    /// </summary>
    /// <value>
    ///     <c>true</c> if [lights off at end]; otherwise, <c>false</c>.
    /// </value>
    bool LightsOffAtEnd { get; set; }

    /// <summary>
    ///     The file names of the files to play
    /// </summary>
    List<FilenameTimecode> Filenames { get; }

    /// <summary>
    ///     Allows an item to be selected back to back in a shuffle configuration.
    /// </summary>
    bool ShuffleAllowsBackToBack { get; set; }

    /// <summary>
    ///     Pick a random file each time - DEFAULT. If false an item cannot be picked back to back again.
    /// </summary>
    bool ShuffleWithReplacement { get; set; }

    /// <summary>
    ///     Used on 2 sections to declare the cleanup filename
    /// </summary>
    string? CleanupFile { get; }

    /// <summary>
    /// ToText and FromText must stay in step so text round-trips.
    /// </summary>
    string ToText();

    void FromText(string text);
}
