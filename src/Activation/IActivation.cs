using System.Reflection;

// ReSharper disable IdentifierTypo
// ReSharper disable InconsistentNaming

namespace ZenriVel.DotNetShared.Activation;

[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
public enum EnumFeatureLevel
{
    /// <summary>
    /// The gaps between values leave room for new tiers. Code compares these values by order, so a
    /// new tier must fit in that order.
    /// </summary>
    FEATURE_LEVEL_DEMO = 0,

    FEATURE_LEVEL_BASIC = 10,

    FEATURE_LEVEL_BASIC_PLUS = 20,

    FEATURE_LEVEL_STANDARD = 30,

    FEATURE_LEVEL_ADVANCED = 40,

    FEATURE_LEVEL_PRO = 50,

    /// <summary>
    /// Shares its value with PRO, so it is another name for the top tier, not a separate tier.
    /// </summary>
    FEATURE_LEVEL_MAX = 50
}

[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
public enum EnumSuperStarFeatureLevel
{
    SS_FEATURE_LEVEL_DEMO = 0,
    /// <summary>
    /// The numbers only set the order. The ribbon counts come from the mapping in the activation
    /// class, not from these values.
    /// </summary>
    SS_FEATURE_LEVEL_2_CCR = 20,
    SS_FEATURE_LEVEL_4_CCR = 40,
    SS_FEATURE_LEVEL_8_CCR = 60,
    SS_FEATURE_LEVEL_16_CCR = 70,
    SS_FEATURE_LEVEL_24_CCR = 80,
    SS_FEATURE_LEVEL_40_CCR = 83,
    SS_FEATURE_LEVEL_60_CCR = 85,
    SS_FEATURE_LEVEL_80_CCR = 86,
    SS_FEATURE_LEVEL_160_CCR = 88,
    SS_FEATURE_LEVEL_320_CCR = 90,
    /// <summary>
    /// Shares its value with the 320 level, so it is another name for the top level.
    /// </summary>
    SS_FEATURE_LEVEL_MAX = 90,
    /// <summary>
    /// Thresholds that raw levels are rounded down from, each the lowest value of its tier.
    /// </summary>
    SS_FEATURE_LEVEL_BASIC = SS_FEATURE_LEVEL_2_CCR,
    SS_FEATURE_LEVEL_STANDARD_L = SS_FEATURE_LEVEL_4_CCR,
    SS_FEATURE_LEVEL_STANDARD_2 = SS_FEATURE_LEVEL_8_CCR,
    SS_FEATURE_LEVEL_STANDARD_3 = SS_FEATURE_LEVEL_16_CCR,
    SS_FEATURE_LEVEL_ADVANCED_L = SS_FEATURE_LEVEL_24_CCR,
    SS_FEATURE_LEVEL_ADVANCED_P1 = SS_FEATURE_LEVEL_40_CCR,
    SS_FEATURE_LEVEL_ADVANCED_P2 = SS_FEATURE_LEVEL_60_CCR,
    SS_FEATURE_LEVEL_ADVANCED = SS_FEATURE_LEVEL_80_CCR,
    SS_FEATURE_LEVEL_PRO_L = SS_FEATURE_LEVEL_160_CCR,
    SS_FEATURE_LEVEL_PRO_P1 = SS_FEATURE_LEVEL_320_CCR
}

// ReSharper disable once InconsistentNaming
[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
public interface IActivation
{
    /// <summary>
    /// The name of the license level for this activation.
    /// </summary>
    public string FeatureLevelName { get; }

    /// <summary>
    /// The name of the person or company that is associated with this activation.
    /// </summary>
    public string LicenseName { get; }

    /// <summary>
    /// The product key.
    /// </summary>
    public string LicenseKey { get; }

    /// <summary>
    /// Is Activated
    /// </summary>
    public bool IsActivated { get; }

    /// <summary>
    /// The maximum number of sequencer tracks.
    /// </summary>
    public int MaxTracks { get; }

    /// <summary>
    /// The maximum number of timing grids.
    /// </summary>
    public int MaxTimingGrids { get; }

    /// <summary>
    /// When sequences and settings are saved, they will be encrypted.
    /// </summary>
    public bool EncryptSaveFiles { get; }

    /// <summary>
    /// Supports DMX intensities.
    /// </summary>
    public bool SupportsDMXIntensity { get; }

    /// <summary>
    /// Supports executing "shell" commands.
    /// </summary>
    public bool SupportsShellCommands { get; }

    /// <summary>
    /// Whether this activation supports creating show sequences (subscriptions) that cannot be opened outside of CSD.
    /// </summary>
    public bool SupportsCreatingProtectedSequences { get; }

    /// <summary>
    /// Whether this activation supports the subsequence feature.
    /// </summary>
    public bool SupportsSubsequence { get; }

    /// <summary>
    /// Supports background sequences on shows.
    /// </summary>
    public bool SupportsShowBackgroundSequences { get; }

    /// <summary>
    /// Supports starting sequences on shows.
    /// </summary>
    public bool SupportsShowStartSequences { get; }

    /// <summary>
    /// Supports ending sequences on shows.
    /// </summary>
    public bool SupportsShowEndSequences { get; }

    /// <summary>
    /// Supports interactive groups on shows.
    /// </summary>
    public bool SupportsShowInteractiveGroups { get; }

    /// <summary>
    /// Supports show on demand.
    /// </summary>
    public bool SupportsShowOnDemand { get; }

    /// <summary>
    /// Supports exporting SuperStar network configurations.
    /// </summary>
    public bool SupportsNetworkExport { get; }

    /// <summary>
    /// Supports writing the blob chunk.
    /// </summary>
    public bool SupportsIntensityBlobs { get; }

    /// <summary>
    /// When a beta feature is bumping the feature level up.  For example when using beta builds of the ++ licensee builds we want to bump the software up one
    /// level to standard but only for beta builds.
    /// </summary>
    public bool BetaFeatureLevelBumped { get; }

    /// <summary>
    /// When a beta build is enabled because the main build is not yet ready, but internal/alpha testers are testing the next version, set to true.  Every time the version number is increased
    /// after each activation/validation this needs to be set back to false.
    /// </summary>
    public bool BetaVersionBumped { get; }

    /// <summary>
    /// The activation feature level that corresponds to the activation file.
    /// </summary>
    public EnumFeatureLevel FeatureLevel { get; }

    /// <summary>
    /// The SuperStar feature level that corresponds to the activation file.
    /// </summary>
    public EnumSuperStarFeatureLevel SuperStarFeatureLevel { get; }

    /// <summary>
    /// The unique ID for this computer.
    /// </summary>
    public string ComputerID { get; }

    /// <summary>
    /// The name of the SuperStar license level.
    /// </summary>
    public string SuperStarFeatureLevelName { get; }

    /// <summary>
    /// If there is an activation issue, this number gets set to a number greater than zero.
    /// </summary>
    public int ActivationIssue { get; }

    /// <summary>
    /// Supports live shows.
    /// </summary>
    public bool SupportsLiveShows { get; }
}
