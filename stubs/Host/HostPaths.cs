// Stand-in for the host application's path service (ILORPath), which the library never builds:
// the host hands it in with Global.Init. Every folder lies under one root folder.
using ZenriVel.DotNetShared;

namespace HostStandIn;

public sealed class HostPaths : ILORPath
{
    private readonly string root;

    /// <param name="root">The folder that holds every path id's folder.</param>
    /// <param name="server">The URL that stands for the vendor's server, e.g. a <see cref="LocalServer"/>'s Url.</param>
    public HostPaths(string root, string server = "http://127.0.0.1/")
    {
        this.root = root;
        RALLEREXServer = server;
    }

    public string RALLEREXServer { get; }

    /// <summary>
    /// One folder per path id, created on demand; "A_B" is the subfolder B of A.
    /// </summary>
    public string GetDirectory(PathIds pathId)
        => Directory.CreateDirectory(Path.Combine([root, .. pathId.ToString().Split('_')])).FullName;

    public string GetDirectoryOrDefault(PathIds pathId) => GetDirectory(pathId);

    public string ResolveFilePath(string filename, PathIds pathId) => ResolveFilePath(filename, GetDirectory(pathId));

    public string ResolveFilePath(string filename, string rallerexPath)
        => string.IsNullOrEmpty(filename) || Path.IsPathRooted(filename) ? filename ?? string.Empty : Path.Combine(rallerexPath, filename);

    public string MakeRelative(string filename, PathIds pathId)
    {
        if (string.IsNullOrEmpty(filename) || !Path.IsPathRooted(filename)) return filename;
        var relative = Path.GetRelativePath(GetDirectory(pathId), filename);
        return relative.StartsWith("..") ? filename : relative;
    }

    public string FilepathToText(string filepath, PathIds relativePathId) => MakeRelative(filepath ?? string.Empty, relativePathId);

    public string FilepathFromText(string text, PathIds relativePathId) => ResolveFilePath(text ?? string.Empty, relativePathId);

    public string ClipboardName2Path(string clipboardName) => throw new NotSupportedException();
    public string CommonDataFirmwarePath => throw new NotSupportedException();
    public string CommonDataSamplesPath => throw new NotSupportedException();
    public string S4PixelEditorDirectory => throw new NotSupportedException();
    public string CommonDataDownloadsPath => throw new NotSupportedException();
    public string WeeklyScheduleFilepath => Path.Combine(root, "weekly schedule");
    public string CalenderScheduleFilepath => Path.Combine(root, "calendar schedule");
    public string ShortenPathname(string pathname, int maxLength = 60) => throw new NotSupportedException();
    public string SequenceFileFilter(bool includeLegacy, bool includeS5) => throw new NotSupportedException();
    public string SupportedMediaFileFilter(bool onlyWavMp3, bool includeVideo) => throw new NotSupportedException();
    public string ShowFileFilter() => throw new NotSupportedException();
    public string S4VisualizerDirectory => throw new NotSupportedException();
    public string DefaultUserDataDirectory => throw new NotSupportedException();

    /// <summary>
    /// Where a download from the server is kept: the URL's path under the internal downloads folder.
    /// </summary>
    public string GetOfflinePath(string url)
        => Path.Combine(GetDirectory(PathIds.RALLEREXInternal_Downloads), Uri.UnescapeDataString(new Uri(url).AbsolutePath).TrimStart('/'));

    public string CanonicalFilename(string relOrFullPath, PathIds pathId, string internalFolder, string fileExt) => throw new NotSupportedException();
    public string CanonizedAudioFilename(string mediaFilename, bool returnWav = true) => throw new NotSupportedException();
    public string GetPlaybackFilename(string sequenceFilename, bool isAnimation, Flags32 enhancedRallerexFlags, int previewRev, PlaybackDisposition disposition) => throw new NotSupportedException();
    public string SuperStarFileFromMovieFile(string movieFile) => throw new NotSupportedException();
    public string FullPath(string programName) => throw new NotSupportedException();
}
