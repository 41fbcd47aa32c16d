/*
 * Reports installation state read from the shared registry key and checks whether that state fits
 * the running app. VerifyRegistryUpToDate folds several conditions into one flag: the installed
 * marker, a recorded version of at least 57, the app directory matching AppContext.BaseDirectory,
 * a telemetry choice that is set, and every PathIds value resolving to a directory.
 */
using ZenriVel.DotNetShared.Windows.Registry;
using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared;

public static class PostInstall {
    private static readonly ILogger? _logger;
    public static bool IsInstalled => RALLEREXRegistry.GetBooleanValue(
        RALLEREXRegistry.SharedKeyName, IRegistryKeys.IsInstalled, false);

    public static int InstalledVersion => RALLEREXRegistry.GetIntegerValue(
        RALLEREXRegistry.SharedKeyName, IRegistryKeys.InstalledVersion, 0);

    private static readonly Version _appVersion;

    public static Version AppVersion => _appVersion;

    public static string AppVersionPublic {
        get {
            // Drops the revision part, so version 60.4.2 gives the string "60.4.2".
            return AppVersion.Major + "." + AppVersion.Minor + "." + AppVersion.Build;
        }
    }

    static PostInstall() {
        _logger = LogUtils.Instance.LogFactory?.CreateLogger("PreInstall");
        _appVersion = new("60.4.2");
    }

    public static bool VerifyRegistryUpToDate(bool checkPathsExist) {
        if (_logger != null) {
            _logger.LogInformation("Checking registry is up to date.");
        }

        // The checks that follow run only while good is still true, but the path loop below runs
        // in every case and can only clear it.
        var good = IsInstalled && InstalledVersion >= 57;

        if (good) {
            var mainPath = Global.RALLEREXPath.GetDirectory(PathIds.App);
            var newPath = AppContext.BaseDirectory;

            good = FileUtils.PathsMatch(mainPath, newPath);
        }

        if (good) {
            // A telemetry choice still at Unknown means setup never finished asking the user.
            good = (TelemetryOptions)RALLEREXRegistry.GetIntegerValue(RALLEREXRegistry.SharedKeyName,
                IRegistryKeys.TelemetryOption, 0) != TelemetryOptions.Unknown;
        }

        // An empty directory for any PathIds value fails the check, and existence on disk is
        // tested only when checkPathsExist is true.
        foreach (PathIds pathItem in Enum.GetValues(typeof(PathIds))) {
            var directory = Global.RALLEREXPath.GetDirectory(pathItem);

            if (string.IsNullOrEmpty(directory)) {
                good = false;
                continue;
            }

            if (checkPathsExist) {
                if (!Directory.Exists(directory)) {
                    good = false;
                }
            }
        }

        if (_logger != null) {
            _logger.LogInformation("Result (true == up to date): {UpToDate}", good);
        }


        return good;
    }
}
