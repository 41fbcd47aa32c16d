/*
 * Contract for locating the program's folders and files. Each PathIds member names a known
 * directory, and the methods convert between full paths, paths relative to such a directory, and
 * text forms. It also builds file dialog filters and derives related filenames for audio, playback
 * and SuperStar files. Callers pick a directory by PathIds rather than by a literal path.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace ZenriVel.DotNetShared;

public interface ILORPath
{
    string ClipboardName2Path(string clipboardName);
    string CommonDataFirmwarePath { get; }
    string CommonDataSamplesPath { get; }
    string GetDirectory(PathIds pathId);
    /// <summary>
    /// The attribute tells nullable analysis that the result is non-null whenever filename is
    /// non-null.
    /// </summary>
    [return: NotNullIfNotNull("filename")]
    string MakeRelative(string filename, PathIds pathId);
    string ResolveFilePath(string filename, string rallerexPath);
    /// <summary>
    /// Two overloads resolve a filename against either a path given as a string or a directory
    /// given by PathIds.
    /// </summary>
    string ResolveFilePath(string filename, PathIds pathId);
    string S4PixelEditorDirectory { get; }
    string CommonDataDownloadsPath { get; }
    string WeeklyScheduleFilepath { get; }
    string CalenderScheduleFilepath { get; }
    /// <summary>
    /// When maxLength is omitted, it defaults to 60.
    /// </summary>
    string ShortenPathname(string pathname, int maxLength = 60);
    string SequenceFileFilter(bool includeLegacy, bool includeS5);
    string SupportedMediaFileFilter(bool onlyWavMp3, bool includeVideo);
    string ShowFileFilter();
    string S4VisualizerDirectory { get; }
    string DefaultUserDataDirectory { get; }
    string RALLEREXServer { get; }
    string GetDirectoryOrDefault(PathIds pathId);
    string GetOfflinePath(string url);
    string CanonicalFilename(string relOrFullPath, PathIds pathId,
        string internalFolder, string fileExt);
    string CanonizedAudioFilename(string mediaFilename, bool returnWav = true);

    /// <summary>
    /// The flags and the preview revision number take part in choosing the playback filename,
    /// alongside the sequence name.
    /// </summary>
    string GetPlaybackFilename(string sequenceFilename, bool isAnimation,
        Flags32 enhancedRallerexFlags, int previewRev,
        PlaybackDisposition disposition);

    string SuperStarFileFromMovieFile(string movieFile);

    string FullPath(string programName);

    /// <summary>
    /// These two form a pair: one turns a path into text relative to the given directory, and the
    /// other turns such text back into a path.
    /// </summary>
    string FilepathToText(string filepath, PathIds relativePathId);
    string FilepathFromText(string text, PathIds relativePathId);
}

/// <summary>
/// The members take values from 0 in declaration order, so inserting a member shifts every later
/// value, and any stored numbers would then point to a different directory.
/// </summary>
[Obfuscation(Feature = "preset(maximum)", Exclude = false)]
public enum PathIds
{
    App,
    UserData,
    Audio,
    Clipboards,
    CommonData,
    Hardware,
    Hardware_DimmingCurves,
    ImportExport,
    KeyMaps,
    Logs,
    RALLEREXInternal,
    RALLEREXInternal_CanonicalAudio,
    RALLEREXInternal_Downloads,
    RALLEREXInternal_SSTemp,
    Network,
    Network_SavedConfigurations,
    Plugins,
    Plugins_DimmingCurves,
    Sequences,
    SuperStar,
    SuperStar_Clipboards,
    SuperStar_Fonts,
    SuperStar_Sequences,
}
