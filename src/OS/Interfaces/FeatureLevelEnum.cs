/*
 * Defines the license tiers for the main product and for the SuperStar line, plus a read-only
 * activation view that reports the current tiers, limits and which features they unlock. Tier
 * values rise with each level, so comparing the numbers orders the tiers.
 */
using System.Reflection;

namespace ZenriVel.DotNetShared.OS.Interfaces;

[Obfuscation(Feature = "preset(maximum)", Exclude = false)]
public enum EnumFeatureLevel
{
    FEATURE_LEVEL_DEMO = 0,
    FEATURE_LEVEL_BASIC = 10,
    FEATURE_LEVEL_BASIC_PLUS = 20,
    FEATURE_LEVEL_STANDARD = 30,
    FEATURE_LEVEL_ADVANCED = 40,
    FEATURE_LEVEL_PRO = 50,
    /// <summary>
    /// MAX shares PRO's value of 50, so turning 50 into text may give either name, and a test such
    /// as level &gt;= FEATURE_LEVEL_MAX matches PRO.
    /// </summary>
    FEATURE_LEVEL_MAX = FEATURE_LEVEL_PRO
}

[Obfuscation(Feature = "preset(maximum)", Exclude = false)]
public enum EnumSuperStarFeatureLevel
{
    /// <summary>
    /// Values rise with each tier, but the gaps shrink from 20 down to 1 near the top (83, 85, 86,
    /// 88, 90), so only their order is regular.
    /// </summary>
    SS_FEATURE_LEVEL_DEMO = 0,

    /// <summary>
    ///     = 2
    /// </summary>
    SS_FEATURE_LEVEL_2_CCR = 20,

    /// <summary>
    ///     = 3
    /// </summary>
    SS_FEATURE_LEVEL_4_CCR = 40,

    /// <summary>
    ///     = 4
    /// </summary>
    SS_FEATURE_LEVEL_8_CCR = 60,

    /// <summary>
    ///     = 5
    /// </summary>
    SS_FEATURE_LEVEL_16_CCR = 70,

    /// <summary>
    ///     = 6
    /// </summary>
    SS_FEATURE_LEVEL_24_CCR = 80,

    /// <summary>
    ///     = 7
    /// </summary>
    SS_FEATURE_LEVEL_40_CCR = 83,

    /// <summary>
    ///     = 8
    /// </summary>
    SS_FEATURE_LEVEL_60_CCR = 85,

    /// <summary>
    ///     = 9
    /// </summary>
    SS_FEATURE_LEVEL_80_CCR = 86,

    /// <summary>
    ///     = 10
    /// </summary>
    SS_FEATURE_LEVEL_160_CCR = 88,

    /// <summary>
    ///     = 11
    /// </summary>
    SS_FEATURE_LEVEL_320_CCR = 90,
    /// <summary>
    /// Aliases 90, the 320 CCR tier.
    /// </summary>
    SS_FEATURE_LEVEL_MAX = SS_FEATURE_LEVEL_320_CCR
}

/// <summary>
/// Read-only activation snapshot holding the license identity, both tier enums, numeric limits and
/// one flag for each gated feature.
/// </summary>
[Obfuscation(Feature = "preset(maximum)", Exclude = false)]
public interface IActivation
{
    string? FeatureLevelName { get; }
    string LicenseName { get; }
    string LicenseKey { get; }
    bool IsActivated { get; }
    int MaxTracks { get; }
    int MaxTimingGrids { get; }
    bool EncryptSaveFiles { get; }
    bool SupportsDMXIntensity { get; }
    bool SupportsShellCommands { get; }
    bool SupportsCreatingProtectedSequences { get; }
    bool SupportsSubsequence { get; }
    bool SupportsShowBackgroundSequences { get; }
    bool SupportsShowStartSequences { get; }
    bool SupportsShowEndSequences { get; }
    bool SupportsShowInteractiveGroups { get; }
    bool SupportsShowOnDemand { get; }
    bool SupportsNetworkExport { get; }
    bool SupportsIntensityBlobs { get; }
    bool BetaFeatureLevelBumped { get; }
    bool BetaVersionBumped { get; }
    EnumFeatureLevel FeatureLevel { get; }
    EnumSuperStarFeatureLevel SuperStarFeatureLevel { get; }
    string ComputerID { get; }
    string SuperStarFeatureLevelName { get; }
    int ActivationIssue { get; }
    bool SupportsLiveShows { get; }
    bool SupportsTimecode { get; }
}
