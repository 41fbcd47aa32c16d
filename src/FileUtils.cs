namespace ZenriVel.DotNetShared;

public static class FileUtils
{
    /// <summary>
    /// The video and MIDI extensions of the supported media file filter.
    /// </summary>
    private static readonly string[] VideoExtensions = [".avi", ".mpe", ".mpeg", ".mpg", ".mp4", ".m1v", ".asf", ".wm", ".wmv"];
    private static readonly string[] MidiExtensions = [".mid", ".midi", ".rmi"];

    public static void CreateDirectoryForFile(string filename)
    {
        var dir = Path.GetDirectoryName(Path.GetFullPath(filename));
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }
    }

    public static bool IsVideoFile(string filename) => HasExtension(filename, VideoExtensions);

    public static bool IsMidiFile(string filename) => HasExtension(filename, MidiExtensions);

    private static bool HasExtension(string filename, string[] extensions)
        => extensions.Contains(Path.GetExtension(filename), StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Time since the file was last written.
    /// </summary>
    public static TimeSpan GetFileAge(string filename) => DateTime.UtcNow - File.GetLastWriteTimeUtc(filename);

    /// <summary>
    /// Makes a file dialog filter such as "Movie files|*.mp4;*.avi" from extensions with their dot.
    /// </summary>
    public static string ConvertExtensionsToWindowsFileFilter(string description, IEnumerable<string> extensions)
        => description + "|" + string.Join(";", extensions.Select(ext => "*" + ext));

    /// <summary>
    /// Counts the files DirectoryCopier.Copy visits: those of the folder, and with recurse those of
    /// every subfolder, skipping top-level subfolders named in skipDirs.
    /// </summary>
    public static int FileCount(string dir, bool recurse, string[]? skipDirs)
    {
        var info = new DirectoryInfo(dir);
        int count = info.GetFiles().Length;
        if (recurse)
        {
            count += info.GetDirectories()
                .Where(sub => skipDirs == null || !skipDirs.Contains(sub.Name))
                .Sum(sub => sub.GetFiles("*", SearchOption.AllDirectories).Length);
        }
        return count;
    }

    /// <summary>
    /// True when both name the same folder or file, whatever their trailing separators.
    /// </summary>
    public static bool PathsMatch(string path1, string path2)
        => string.Equals(Path.TrimEndingDirectorySeparator(Path.GetFullPath(path1)),
            Path.TrimEndingDirectorySeparator(Path.GetFullPath(path2)),
            OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
}
