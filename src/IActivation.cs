/*
 * Read-only view of the current activation: license identity, the general and SuperStar tiers with
 * their display names, numeric limits, and one flag for each optional capability. Only getters are
 * declared, so callers can query this state but cannot change it through this interface.
 */
using System.Reflection;

namespace ZenriVel.DotNetShared
{
    [Obfuscation(Feature = "preset(maximum)", Exclude = false)]
    public interface IActivation
    {
        public string FeatureLevelName { get; }
        public string LicenseName { get; }
        public string LicenseKey { get; }
        public bool IsActivated { get; }
        public int MaxTracks { get; }
        public int MaxTimingGrids { get; }
        public bool EncryptSaveFiles { get; }
        public bool SupportsDMXIntensity { get; }
        public bool SupportsShellCommands { get; }
        public bool SupportsCreatingProtectedSequences { get; }
        public bool SupportsSubsequence { get; }
        public bool SupportsShowBackgroundSequences { get; }
        public bool SupportsShowStartSequences { get; }
        public bool SupportsShowEndSequences { get; }
        public bool SupportsShowInteractiveGroups { get; }
        public bool SupportsShowOnDemand { get; }
        public bool SupportsNetworkExport { get; }
        public bool SupportsIntensityBlobs { get; }
        public bool BetaFeatureLevelBumped { get; }
        public bool BetaVersionBumped { get; }
        /// <summary>
        /// Both tier enums rise in value with the tier, so callers can compare these with
        /// relational operators.
        /// </summary>
        public EnumFeatureLevel FeatureLevel { get; }
        public EnumSuperStarFeatureLevel SuperStarFeatureLevel { get; }
        public string ComputerID { get; }
        public string SuperStarFeatureLevelName { get; }
        /// <summary>
        /// The activation issue is reported as an int rather than as a flag.
        /// </summary>
        public int ActivationIssue { get; }
        public bool SupportsLiveShows { get; }
    }
}
