/*
 * Holds the one shared copy of the program's license state and the limits derived from it. The
 * private constructor and both activation methods each build a fresh Activation, hand it to
 * RefreshStatus, and let it overwrite every property. RefreshStatus copies the reported values,
 * derives the tier flags, the channel, pixel and network limits and the dashed key, then raises
 * ActivationUpdate so that listeners can read the new state. Callers reach the state only through
 * Instance, and the setters are private, so RefreshStatus is the only place the values change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared.Activation;

public sealed class RALLEREXActivation : ILORActivation
{
    /// <summary>
    /// Null when LogUtils has no factory; every log call uses ?. so logging is then skipped.
    /// </summary>
    private readonly ILogger? _logger = LogUtils.Instance.LogFactory?.CreateLogger<RALLEREXActivation>();

    /// <summary>
    /// Raised at the end of every RefreshStatus. The constructor's refresh runs before anyone can
    /// reach the instance, so that first raise has no listeners.
    /// </summary>
    public event EventHandler? ActivationUpdate;
    
    /// <summary>
    /// Built once when the type is first used, which also runs the first RefreshStatus.
    /// </summary>
    private static readonly ILORActivation TheActivation = new RALLEREXActivation();

    public static ILORActivation Instance => TheActivation;

    /// <summary>
    /// The strings start empty so they are never null, then RefreshStatus fills them from a new
    /// Activation.
    /// </summary>
    private RALLEREXActivation()
    {
        ComputerId = string.Empty;
        FeatureLevelName = string.Empty;
        SuperStarFeatureLevelName = string.Empty;
        LicenseHolder = string.Empty;
        LicenseKey = string.Empty;
        LicenseKeyWithDashes = string.Empty;
        RefreshStatus(new Activation());
    }

    public int ActivationIssue { get; private set; }

    /// <summary>
    /// True only when the feature level is exactly Pro and the SuperStar level is exactly 320 CCR.
    /// </summary>
    public bool AtMaxFeatureLevel { get; private set; }

    public bool BetaLicenseFeatureLevelBumped { get; private set; }

    public bool BetaLicenseVersionBumped { get; private set; }

    public string ComputerId { get; private set; }

    public bool DemoMode { get; private set; }

    public bool HasBasicPlus { get; private set; }

    public bool HasStandard { get; private set; }

    public bool HasAdvanced { get; private set; }

    public bool HasPro { get; private set; }

    public int MaxTracks { get; private set; }

    /// <summary>
    /// The track limit, under the name the interface gives it.
    /// </summary>
    public int MaxGridViews => MaxTracks;

    public int MaxTimingGrids { get; private set; }

    /// <summary>
    /// 600 at Pro, otherwise 0.
    /// </summary>
    public int MaxMotionEffectRows { get; private set; }

    public bool IsActivated { get; private set; }

    /// <summary>
    /// The enum's underlying number, e.g. Standard is stored as 30.
    /// </summary>
    public int FeatureLevel { get; private set; }

    public string FeatureLevelName { get; private set; }

    public string SuperStarFeatureLevelName { get; private set; }

    public string LicenseHolder { get; private set; }

    public string LicenseKey { get; private set; }

    /// <summary>
    /// The key in groups of five joined by dashes, e.g. "ABCDEFGHIJKL" becomes "ABCDE-FGHIJ-KL".
    /// </summary>
    public string LicenseKeyWithDashes { get; private set; }

    public bool EncryptSaveFiles { get; private set; }

    public bool SupportsIntensityFiles { get; private set; }

    public bool SupportsShellCommands { get; private set; }

    public bool SupportsCreatingProtectedSequences { get; private set; }

    public bool SupportsSubsequence { get; private set; }

    /// <summary>
    /// -1 for demo or unknown tiers, 0 for Basic to Standard, and one less than the configured
    /// network count for Advanced and Pro.
    /// </summary>
    public int MaxRallerexNetwork { get; private set; }

    public byte MaxRallerexUnit { get; private set; }

    public bool SupportsNonRallerexNetworks { get; private set; }

    public int SuperStarMaxRibbons { get; private set; }

    public int SuperStarMaxChannels { get; private set; }

    public int SuperStarMaxPixels { get; private set; }

    public bool SupportsDMXIntensity { get; private set; }

    public bool SupportsVideo { get; private set; }

    public bool SupportsFullScreenVideo { get; private set; }

    public bool SupportsSpectrograms { get; private set; }

    public bool SupportsNetworkExport { get; private set; }

    public bool SupportsShowBackgroundSequences { get; private set; }

    public bool SupportsShowStartSequences { get; private set; }

    public bool SupportsShowEndSequences { get; private set; }

    public bool SupportsShowInteractiveGroups { get; private set; }
    
    public bool SupportsShowOnDemand { get; private set; }

    public bool SupportsLiveShows { get; private set; }

    /// <summary>
    /// Rallerex channels must be inside both the network and the unit limits. Any other device type
    /// depends only on the tier flag. When the tier falls to the default case, MaxRallerexNetwork
    /// is -1, so no network of 0 or above passes.
    /// </summary>
    public bool FeatureLevelSupportsChannel(RALLEREXDeviceType deviceType, int network, byte unit)
    {
        // Example at Standard, where the network limit is 0 and the unit limit is 8: network 0
        // unit 8 passes, but network 1 or unit 9 fails.
        return deviceType switch
        {
            RALLEREXDeviceType.RALLEREX => network <= MaxRallerexNetwork && unit <= MaxRallerexUnit,
            _ => SupportsNonRallerexNetworks
        };
    }

    /// <summary>
    /// Rallerex devices are always allowed. DMX needs a tier that allows other networks. Every
    /// other type is refused.
    /// </summary>
    public bool FeatureLevelSupportsDeviceType(RALLEREXDeviceType deviceType)
    {
        return deviceType switch
        {
            RALLEREXDeviceType.RALLEREX => true,
            RALLEREXDeviceType.DMX => SupportsNonRallerexNetworks,
            _ => false
        };
    }

    /// <summary>
    /// A new Activation is used each time; if its activation call throws, RefreshStatus is skipped
    /// and the previous state stays.
    /// </summary>
    public void ActivateRALLEREX(string authToken, string userName, string licenseKey)
    {
        _logger?.LogInformation("ActivateRALLEREX");
        Trace.Flush();
        var betaStatus = new Activation();
        betaStatus.ActivateRALLEREX(authToken, userName, licenseKey);
        RefreshStatus(betaStatus);
    }

    /// <summary>
    /// Same flow as the online activation, except that the offline call is made on the new
    /// Activation.
    /// </summary>
    public void ActivateRALLEREXOffline(string authToken, string userName, string licenseKey)
    {
        _logger?.LogInformation("ActivateRALLEREXOffline");
        Trace.Flush();
        var betaStatus = new Activation();
        betaStatus.ActivateRALLEREXOffline(authToken, userName, licenseKey);
        RefreshStatus(betaStatus);
    }

    /// <summary>
    /// Only computes a key; it changes no state and raises no event.
    /// </summary>
    public string CalculateOfflineRegistrationKey(string userName, string licenseKey)
    {
        var betaStatus = new Activation();
        return betaStatus.OfflineRegistrationKey(userName, licenseKey);
    }

    /// <summary>
    /// Removes every dash and then trims outer whitespace, so " AB-CD " gives "ABCD"; null gives an
    /// empty string.
    /// </summary>
    public static string NormalizeLicenseKey(string? key)
    {
        return key?.Replace("-", string.Empty).Trim() ?? string.Empty;
    }

    /// <summary>
    /// The interface call forwards to the static version, so both give the same result.
    /// </summary>
    string ILORActivation.NormalizeLicenseKey(string key) => NormalizeLicenseKey(key);

    public string CheckForPossibleUnactivatedUpgrade()
    {
        _logger?.LogInformation("CheckForPossibleUnactivatedUpgrade");
        Trace.Flush();
        // True when the last refresh left a holder and key but reported no activation.
        if (!IsActivated && !string.IsNullOrEmpty(LicenseHolder) && !string.IsNullOrEmpty(LicenseKey))
        {
            return
                "It appears that you might have just attempted to upgrade your Light-O-Rama Sequencer software.  " +
                "However, currently your software is not activated and the necessary product registration files have not been copied " +
                "to your computer.  Please close all Light-O-Rama software and restart it.  If problems persist please contact " +
                "Light-O-Rama Technical Support and the upgrade support team will work to resolve this issue.";
        }

        return string.Empty;
    }

    public string? GetBetaMessage()
    {
        // Always null.
        return null;
    }

    private void OnActivationUpdate(EventArgs e)
    {
        ActivationUpdate?.Invoke(this, e);
    }

    /// <summary>
    /// Order matters here: the Has flags are set before the video and spectrogram flags that read
    /// them, ribbons before pixels and channels, and the network flag is reset before the switch.
    /// The event comes last so that handlers see finished state.
    /// </summary>
    private void RefreshStatus(IActivation activationInfo)
    {
        _logger?.LogInformation("RefreshStatus");
        FeatureLevel = (int)activationInfo.FeatureLevel;
        FeatureLevelName = activationInfo.FeatureLevelName;
        LicenseHolder = activationInfo.LicenseName;
        LicenseKey = activationInfo.LicenseKey;
        IsActivated = activationInfo.IsActivated;
        MaxTracks = activationInfo.MaxTracks;
        MaxTimingGrids = activationInfo.MaxTimingGrids;
        EncryptSaveFiles = activationInfo.EncryptSaveFiles;
        SupportsDMXIntensity = activationInfo.SupportsDMXIntensity;
        SupportsShellCommands = activationInfo.SupportsShellCommands;

        // These compare underlying numbers, so Advanced (40) sets HasBasicPlus, HasStandard and
        // HasAdvanced but not HasPro.
        DemoMode = (activationInfo.FeatureLevel == EnumFeatureLevel.FEATURE_LEVEL_DEMO);
        HasBasicPlus = activationInfo.FeatureLevel >= EnumFeatureLevel.FEATURE_LEVEL_BASIC_PLUS;
        HasStandard = activationInfo.FeatureLevel >= EnumFeatureLevel.FEATURE_LEVEL_STANDARD;
        HasAdvanced = activationInfo.FeatureLevel >= EnumFeatureLevel.FEATURE_LEVEL_ADVANCED;
        HasPro = activationInfo.FeatureLevel >= EnumFeatureLevel.FEATURE_LEVEL_PRO;
        SupportsVideo = HasBasicPlus;
        SupportsFullScreenVideo = HasAdvanced;
        SupportsSpectrograms = HasPro;
        SupportsCreatingProtectedSequences = activationInfo.SupportsCreatingProtectedSequences;
        SupportsSubsequence = activationInfo.SupportsSubsequence;
        ComputerId = activationInfo.ComputerID;
        ActivationIssue = activationInfo.ActivationIssue;
        BetaLicenseFeatureLevelBumped = activationInfo.BetaFeatureLevelBumped;
        BetaLicenseVersionBumped = activationInfo.BetaVersionBumped;
        SupportsIntensityFiles = activationInfo.SupportsIntensityBlobs;
        MaxMotionEffectRows = HasPro ? 600 : 0;
        SupportsNetworkExport = activationInfo.SupportsNetworkExport;
        SupportsShowBackgroundSequences = activationInfo.SupportsShowBackgroundSequences;
        SupportsShowStartSequences = activationInfo.SupportsShowStartSequences;
        SupportsShowEndSequences = activationInfo.SupportsShowEndSequences;
        SupportsShowInteractiveGroups = activationInfo.SupportsShowInteractiveGroups;
        SupportsShowOnDemand = activationInfo.SupportsShowOnDemand;
        SupportsLiveShows = activationInfo.SupportsLiveShows;

        // Only exact tier values match; demo and any value between tiers give 0 ribbons.
        SuperStarMaxRibbons = activationInfo.SuperStarFeatureLevel switch
        {
            EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_2_CCR => 2,
            EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_4_CCR => 4,
            EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_8_CCR => 8,
            EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_16_CCR => 17,
            EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_24_CCR => 25,
            EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_40_CCR => 41,
            EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_60_CCR => 61,
            EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_80_CCR => 81,
            EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_160_CCR => 161,
            EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_320_CCR => 320,
            _ => 0
        };
        // Example at 4 CCR: 4 ribbons give 200 pixels, which give 600 channels.
        SuperStarMaxPixels = SuperStarMaxRibbons * 50;
        SuperStarMaxChannels = SuperStarMaxPixels * 3;
        SuperStarFeatureLevelName = activationInfo.SuperStarFeatureLevelName;
        // Reset on every refresh, so only the Advanced and Pro case can turn it back on.
        SupportsNonRallerexNetworks = false;

        // Matches exact enum values, so demo, or any level between tiers, falls to the default
        // case.
        switch (activationInfo.FeatureLevel)
        {
            case EnumFeatureLevel.FEATURE_LEVEL_BASIC:
                MaxRallerexNetwork = 0;
                MaxRallerexUnit = 2;
                break;
            case EnumFeatureLevel.FEATURE_LEVEL_BASIC_PLUS:
                MaxRallerexNetwork = 0;
                MaxRallerexUnit = 4;
                break;
            case EnumFeatureLevel.FEATURE_LEVEL_STANDARD:
                MaxRallerexNetwork = 0;
                MaxRallerexUnit = 8;
                break;
            case EnumFeatureLevel.FEATURE_LEVEL_ADVANCED:
            case EnumFeatureLevel.FEATURE_LEVEL_PRO:
                // Read from the network preferences at refresh time, so a later change there has
                // no effect until the next refresh; a total of 0 gives -1.
                MaxRallerexNetwork = NetworkPreferences.Instance.TotalRallerexNetworks - 1;
                MaxRallerexUnit = 240;
                SupportsNonRallerexNetworks = true;
                break;
            default:
                // -1 means no network of 0 or above passes the channel check, so demo and unknown
                // tiers get no Rallerex channels.
                MaxRallerexNetwork = -1;
                MaxRallerexUnit = 0;
                break;
        }
        
        AtMaxFeatureLevel = (activationInfo.FeatureLevel == EnumFeatureLevel.FEATURE_LEVEL_PRO &&
                             activationInfo.SuperStarFeatureLevel == EnumSuperStarFeatureLevel.SS_FEATURE_LEVEL_320_CCR);

        // LicenseKey was copied from the activation above, so this reflects the new key.
        if (string.IsNullOrEmpty(LicenseKey))
        {
            LicenseKeyWithDashes = string.Empty;
        }
        else
        {
            var parts = new List<string>();
            var valueLength = LicenseKey.Length;
            // Steps by five; the final group holds whatever is left, from one to five characters.
            for (var i = 0; i < valueLength; i += 5)
            {
                // Keeps the last Substring inside the string, e.g. a 12-character key ends with a
                // group of 2 at index 10.
                var length = Math.Min(5, valueLength - i);
                parts.Add(LicenseKey.Substring(i, length));
            }

            LicenseKeyWithDashes = string.Join("-", parts);
        }

        // Logs both levels after all state is set.
        _logger?.LogInformation("activationInfo: {0} {1}", activationInfo.FeatureLevel.ToString(), activationInfo.SuperStarFeatureLevel);
        // Handlers run on the thread that called RefreshStatus, before that call returns.
        OnActivationUpdate(EventArgs.Empty);
    }
}
