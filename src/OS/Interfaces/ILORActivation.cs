/*
 * Declares the activation service. It exposes license holder and key data, the feature level as a
 * plain int with a boolean for each tier, numeric limits for grids, motion rows, networks and
 * SuperStar output, and a flag for each gated feature. Its methods activate online or offline,
 * compute an offline registration key, normalize keys, check whether a channel or device type fits
 * the current level, and produce user-facing messages.
 */
namespace ZenriVel.DotNetShared.OS.Interfaces;

public interface ILORActivation
{
    /// <summary>
    /// Carries only EventArgs, so handlers must re-read the properties to learn the new state.
    /// </summary>
    event EventHandler ActivationUpdate;

    int ActivationIssue { get; }
    bool AtMaxFeatureLevel { get; }
    bool BetaLicenseFeatureLevelBumped { get; }
    bool BetaLicenseVersionBumped { get; }
    string ComputerId { get; }
    bool DemoMode { get; }
    bool HasBasicPlus { get; }
    bool HasStandard { get; }
    bool HasAdvanced { get; }
    bool HasPro { get; }
    int MaxGridViews { get; }
    int MaxTimingGrids { get; }
    int MaxMotionEffectRows { get; }
    bool IsActivated { get; }
    /// <summary>
    /// An int here, unlike the EnumFeatureLevel property on IActivation.
    /// </summary>
    int FeatureLevel { get; }
    string FeatureLevelName { get; }
    string SuperStarFeatureLevelName { get; }
    string LicenseHolder { get; }
    string LicenseKey { get; }
    string LicenseKeyWithDashes { get; }
    bool EncryptSaveFiles { get; }
    bool SupportsIntensityFiles { get; }
    bool SupportsShellCommands { get; }
    bool SupportsCreatingProtectedSequences { get; }
    bool SupportsSubsequence { get; }
    int MaxRallerexNetwork { get; }
    /// <summary>
    /// Highest unit ID allowed on a RALLEREX network.
    /// </summary>
    byte MaxRallerexUnit { get; }
    bool SupportsNonRallerexNetworks { get; }
    int SuperStarMaxRibbons { get; }
    int SuperStarMaxChannels { get; }
    int SuperStarMaxPixels { get; }
    bool SupportsDMXIntensity { get; }
    bool SupportsVideo { get; }
    bool SupportsFullScreenVideo { get; }
    bool SupportsSpectrograms { get; }
    bool SupportsNetworkExport { get; }
    bool SupportsShowBackgroundSequences { get; }
    bool SupportsShowStartSequences { get; }
    bool SupportsShowEndSequences { get; }
    bool SupportsShowInteractiveGroups { get; }
    bool SupportsShowOnDemand { get; }
    bool SupportsLiveShows { get; }
    bool SupportsTimecode { get; }

    /// <summary>
    /// Addresses a channel by device type, a network number and a unit byte, matching the types of
    /// MaxRallerexNetwork and MaxRallerexUnit.
    /// </summary>
    bool FeatureLevelSupportsChannel(RALLEREXDeviceType deviceType, int network, byte unit);

    bool FeatureLevelSupportsDeviceType(RALLEREXDeviceType deviceType);

    void ActivateRALLEREX(string authToken, string userName, string licenseKey);

    void ActivateRALLEREXOffline(string authToken, string userName, string licenseKey);

    /// <summary>
    /// Takes the same user name and license key as ActivateRALLEREXOffline.
    /// </summary>
    string CalculateOfflineRegistrationKey(string userName, string licenseKey);

    string CheckForPossibleUnactivatedUpgrade();

    string GetBetaMessage();

    string NormalizeLicenseKey(string key);

    string GetActivationSuccessMessage();

    string GetLicenseDesc();
}
