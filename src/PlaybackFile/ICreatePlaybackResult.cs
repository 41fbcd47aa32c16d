namespace ZenriVel.DotNetShared.PlaybackFile;

/// <summary>
///     Standard export playback result bundle
/// </summary>
public interface ICreatePlaybackResult
{
    /// <summary>
    ///     The playback filename
    /// </summary>
    string PlaybackFilename { get; }

    /// <summary>
    /// True when the playback file was written during this run.
    /// </summary>
    bool PlaybackUpdated { get; }

    /// <summary>
    /// Why the playback file was created.
    /// </summary>
    string CreateReason { get; }

    /// <summary>
    ///     All the warnings that occurred, if any
    /// </summary>
    string AllWarnings { get; }

    /// <summary>
    ///     All the errors that occurred, if any
    /// </summary>
    string AllErrors { get; }

    /// <summary>
    ///     Number of warnings
    /// </summary>
    int WarningCount { get; }

    /// <summary>
    ///     Number of errors
    /// </summary>
    int ErrorCount { get; }

    /// <summary>
    ///     True on success (no errors)
    /// </summary>
    bool Success { get; }

    /// <summary>
    ///     Get an warning string by index
    /// </summary>
    /// <param name="index">the index</param>
    /// <returns>the string</returns>
    string GetWarning(int index);

    /// <summary>
    ///     Get an error string by index
    /// </summary>
    /// <param name="index">the index</param>
    /// <returns>the string</returns>
    string GetError(int index);
}
