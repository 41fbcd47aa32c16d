using System.Diagnostics.CodeAnalysis;

namespace ZenriVel.DotNetShared.OS.Interfaces;

/// <summary>
///     Instance of this in all paths constructs
/// </summary>
public interface ILORPath
{
    /// <summary>
    ///     Get firmware download path maybe offline for some systems.
    /// </summary>
    string FirmwarePath { get; }

    /// <summary>
    ///     Get path for  weekly filename, maybe offline for some systems.
    /// </summary>
    string WeeklyScheduleFilepath { get; }

    /// <summary>
    ///     Get path for calendar version
    /// </summary>
    string CalenderScheduleFilepath { get; }

    /// <summary>
    ///     Get S4 visualizer directory
    /// </summary>
    string S4VisualizerDirectory { get; }

    /// <summary>
    ///     Get RALLEREXServer path
    /// </summary>
    string RALLEREXServer { get; }

    /// <summary>
    ///     Get directory
    /// </summary>
    /// <exception cref="DirectoryNotFoundException"></exception>
    string GetDirectory(PathIds pathId);

    /// <summary>
    /// Maps a clipboard name to its file path.
    /// </summary>
    string ClipboardName2Path(string clipboardName);

    /// <summary>
    ///     Makes relative, aware of special paths like CommonData
    /// </summary>
    /// <param name="filename">full path or relative like nothing or ../../SSCommon</param>
    /// <param name="pathId">pathId to assume </param>
    /// <returns>text that is full or relative to the type of pathId</returns>
    [return: NotNullIfNotNull(nameof(filename))]
    string? MakeRelative(string? filename, PathIds pathId);

    /// <summary>
    ///     Resolves a filepath that could be relative or not. If relative is made aboslute.
    /// </summary>
    string? ResolveFilePath(string filename, string rallerexPath);

    /// <summary>
    ///     Resolves a filepath that could be relative or not. If relative is made aboslute.
    /// </summary>
    string? ResolveFilePath(string filename, PathIds pathId);

    /// <summary>
    ///     Given a long pathname, give me a display of it up to a maximum length.
    /// </summary>
    /// <param name="pathname">the path</param>
    /// <param name="maxLength">max length</param>
    /// <returns>the shortened pathname</returns>
    string? ShortenPathname(string? pathname, int maxLength = 60);

    /// <summary>
    /// File dialog filter string for supported media.
    /// </summary>
    string SupportedMediaFileFilter(bool onlyWavMp3, bool includeVideo);

    /// <summary>
    /// Unlike GetDirectory, this does not throw for a missing directory.
    /// </summary>
    string GetDirectoryOrDefault(PathIds pathId);

    /// <summary>
    /// Local copy of a URL, or null when there is none.
    /// </summary>
    string? GetOfflinePath(string url);

    string? CanonicalFilename(string relOrFullPath, PathIds pathId, string internalFolder, string fileExt);

    /// <summary>
    ///     Get the path to something in the audio CanonicalAudio path
    /// </summary>
    /// <param name="mediaFilename">the filename to canonize</param>
    /// <param name="returnWav">true if must return a wav. Otherwise will return what the data has</param>
    /// <returns>proper filepath</returns>
    string CanonizedAudioFilename(string mediaFilename, bool returnWav = true);

    /// <summary>
    /// Works out the playback file name for a sequence; the disposition decides the target.
    /// </summary>
    string? GetPlaybackFilename(string sequenceFilename, bool isAnimation, Flags32 enhancedRallerexFlags, int previewRev, PlaybackDisposition disposition);

    string? SuperStarFileFromMovieFile(string movieFile);

    string FullPath(string programName);

    /// <summary>
    /// FilepathToText and FilepathFromText convert between a full path and text relative to the
    /// path ID.
    /// </summary>
    string FilepathToText(string? filepath, PathIds relativePathId);

    string FilepathFromText(string? text, PathIds relativePathId);
}
