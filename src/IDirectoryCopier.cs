namespace ZenriVel.DotNetShared;

/// <summary>
///     Directory copier
/// </summary>
public interface IDirectoryCopier
{
    /// <summary>
    ///     Copies files, with progress, with token and with overwrite
    /// </summary>
    /// <exception cref="DirectoryNotFoundException"></exception>
    Task Copy(string sourceDirName, string destDirName, bool copySubDirs, string[] skipDirs, bool overwrite, IProgress<int> progress, CancellationToken token);
}
