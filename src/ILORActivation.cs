/*
 * Contract for the RALLEREX activation service. It reports the license, the tier and per-feature
 * limits, answers whether a given device channel or device type is allowed, and runs online or
 * offline activation. ActivationUpdate announces changes, so callers that cache any of these
 * values should re-read them when it fires.
 */
namespace ZenriVel.DotNetShared
{
    /// <summary>
    /// Interface to RALLEREX Activation API.
    /// </summary>
    public interface ILORActivation
    {
        int ActivationIssue { get; }

        bool AtMaxFeatureLevel { get; }
        bool BetaLicenseFeatureLevelBumped { get; }
        bool BetaLicenseVersionBumped { get; }
        string ComputerId { get; }
        bool DemoMode { get; }
        /// <summary>
        /// The handler gets plain EventHandler arguments, so the new state has to be read back from
        /// the properties.
        /// </summary>
        event EventHandler? ActivationUpdate;
        bool EncryptSaveFiles { get; }
        /// <summary>
        /// A raw int rather than EnumFeatureLevel, so it needs a cast before comparing it with the
        /// enum's tiers.
        /// </summary>
        int FeatureLevel { get; }
        string FeatureLevelName { get; }
        bool HasAdvanced { get; }
        bool HasBasicPlus { get; }
        bool HasPro { get; }
        bool HasStandard { get; }
        bool IsActivated { get; }
        string LicenseHolder { get; }
        string LicenseKey { get; }
        /// <summary>
        /// The same key is exposed in two forms, a plain one and one with dashes.
        /// </summary>
        string LicenseKeyWithDashes { get; }
        int MaxGridViews { get; }
        int MaxRallerexNetwork { get; }
        /// <summary>
        /// MaxRallerexUnit is a byte, matching the unit parameter of FeatureLevelSupportsChannel.
        /// </summary>
        byte MaxRallerexUnit { get; }
        int MaxMotionEffectRows { get; }
        int MaxTimingGrids { get; }
        int SuperStarMaxRibbons { get; }
        int SuperStarMaxChannels { get; }
        int SuperStarMaxPixels { get; }
        string SuperStarFeatureLevelName { get; }
        bool SupportsCreatingProtectedSequences { get; }
        bool SupportsDMXIntensity { get; }
        bool SupportsFullScreenVideo { get; }
        bool SupportsIntensityFiles { get; }
        bool SupportsNetworkExport { get; }
        bool SupportsNonRallerexNetworks { get; }
        bool SupportsShellCommands { get; }
        bool SupportsShowBackgroundSequences { get; }
        bool SupportsShowEndSequences { get; }
        bool SupportsShowInteractiveGroups { get; }
        bool SupportsShowOnDemand { get; }
        bool SupportsShowStartSequences { get; }
        bool SupportsSpectrograms { get; }
        bool SupportsSubsequence { get; }
        bool SupportsVideo { get; }

        /// <summary>
        /// The unit argument is a byte, so it compares directly with MaxRallerexUnit.
        /// </summary>
        public bool FeatureLevelSupportsChannel(RALLEREXDeviceType deviceType, int network, byte unit);
        public bool FeatureLevelSupportsDeviceType(RALLEREXDeviceType deviceType);

        void ActivateRALLEREX(string authToken, string userName, string licenseKey);
        /// <summary>
        /// The offline activation takes the same arguments as ActivateRALLEREX.
        /// </summary>
        void ActivateRALLEREXOffline(string authToken, string userName, string licenseKey);
        /// <summary>
        /// Takes the same user name and license key as the activation calls, but no auth token.
        /// </summary>
        public string CalculateOfflineRegistrationKey(string userName, string licenseKey);
        public string CheckForPossibleUnactivatedUpgrade();

        public string GetBetaMessage();
        public string NormalizeLicenseKey(string key);
        /// <summary>
        /// Unlike the properties above it, this one is declared with an explicit public modifier.
        /// </summary>
        public bool SupportsLiveShows { get; }
    }
}
