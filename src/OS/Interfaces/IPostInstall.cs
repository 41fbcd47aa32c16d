using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared.OS.Interfaces;

public interface IPostInstall
{
    /// <summary>
    /// The telemetry choice is saved with the install state.
    /// </summary>
    TelemetryOptions TelemetryOption { get; set; }

    /// <summary>
    ///     Gets the app version recorded on last Post Install update
    /// </summary>
    Version AppVersion { get; }

    /// <summary>
    ///     Gets the app version text for display recorded on last Post Install update
    /// </summary>
    string AppVersionText { get; }

    /// <summary>
    ///     Gets the common data samples path.
    /// </summary>
    /// <value>
    ///     The common data samples path.
    /// </value>
    string CommonDataSamplesPath { get; }

    /// <summary>
    /// The paths below are fixed by the post-install step.
    /// </summary>
    string CommonDataDownloadsPath { get; }
    string S4PixelEditorDirectory { get; }

    /// <summary>
    ///     Get path to the RALLEREXServer directory
    /// </summary>
    string RALLEREXServer { get; }

    string S4VisualizerDirectory { get; }

    /// <summary>
    ///     Indicates path are ok, can check on init.
    /// </summary>
    bool PathsAreOk { get; }

    /// <summary>
    ///     Indicates that postInstall has been completed, good enough to can check on init.
    /// </summary>
    bool IsInstalled { get; }

    /// <summary>
    /// When true, post-install runs again even if it is already complete.
    /// </summary>
    bool ForceUpdate { get; set; }

    /// <summary>
    ///     Gets the default user data directory.
    /// </summary>
    /// <value>
    ///     The default user data directory.
    /// </value>
    string DefaultUserDataDirectory { get; }

    /// <summary>
    /// With checkPathsExist the check also confirms that the folders exist on disk.
    /// </summary>
    bool IsPostInstallComplete(bool checkPathsExist, bool checkAppPath = true, ILogger? logger = null);

    /// <summary>
    /// Copies the installed files with the given copier; the token can cancel the copy.
    /// </summary>
    Task InstallFiles(IDirectoryCopier directoryCopier, CancellationToken token);

    /// <summary>
    ///     Gets the directory that is related to the pathId
    /// </summary>
    /// <exception cref="DirectoryNotFoundException"></exception>
    string GetDirectory(PathIds pathId);

    /// <summary>
    ///     updates path in memory to the new base path.
    /// </summary>
    /// <param name="newUserDataPath">The new user data path.</param>
    /// <param name="logger">log it</param>
    /// <exception cref="Exception">Path ' + newUserDataPath + ' does not exist.</exception>
    void UpdatePaths(string newUserDataPath, ILogger? logger = null);

    /// <summary>
    ///     Creates directories that it should
    /// </summary>
    /// <exception cref="DirectoryNotFoundException"></exception>
    void CheckDirectories(ILogger? logger = null);

    /// <summary>
    /// File dialog filter for supported media types.
    /// </summary>
    string SupportedMediaFileFilter(bool onlyWavMp3, bool includeVideo);
}
