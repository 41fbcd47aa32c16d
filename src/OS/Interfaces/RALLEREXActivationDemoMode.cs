/*
 * Gives fixed answers to every ILORActivation query for an unlicensed demo session. Every
 * capability check reports off, every limit sits at its lowest, and every text is empty except the
 * two level names. Nothing is stored and no member changes state, so the instance gives the same
 * answers for its whole life and needs no setup call before use.
 */
namespace ZenriVel.DotNetShared.OS.Interfaces;

public class RALLEREXActivationDemoMode : ILORActivation
{
#pragma warning disable 0067
    /// <summary>
    /// Declared to meet the interface; nothing here ever raises it, so handlers added to it are
    /// never called.
    /// </summary>
    public event EventHandler ActivationUpdate;
#pragma warning restore 0067

    public int ActivationIssue => 0;
    public bool AtMaxFeatureLevel => false;
    public bool BetaLicenseFeatureLevelBumped => false;
    public bool BetaLicenseVersionBumped => false;
    public string ComputerId => string.Empty;
    public bool DemoMode => true;
    public bool HasBasicPlus => false;
    public bool HasStandard => false;
    public bool HasAdvanced => false;
    public bool HasPro => false;
    /// <summary>
    /// One grid view and one timing grid are the only limits above zero; motion effect rows, the
    /// SuperStar counts and the unit limit are all zero.
    /// </summary>
    public int MaxGridViews => 1;
    public int MaxTimingGrids => 1;
    public int MaxMotionEffectRows => 0;
    public bool IsActivated => false;
    public int FeatureLevel => 0;
    public string FeatureLevelName => "Demo";
    public string SuperStarFeatureLevelName => "Demo";
    public string LicenseHolder => string.Empty;
    public string LicenseKey => string.Empty;
    public string LicenseKeyWithDashes => string.Empty;
    /// <summary>
    /// Apart from DemoMode, this is the only flag here that reports true.
    /// </summary>
    public bool EncryptSaveFiles => true;
    public bool SupportsIntensityFiles => false;
    public bool SupportsShellCommands => false;
    public bool SupportsCreatingProtectedSequences => false;
    public bool SupportsSubsequence => false;
    /// <summary>
    /// -1 allows no RALLEREX network, since every network number would exceed it.
    /// </summary>
    public int MaxRallerexNetwork => -1;
    public byte MaxRallerexUnit => 0;
    public bool SupportsNonRallerexNetworks => false;
    public int SuperStarMaxRibbons => 0;
    public int SuperStarMaxChannels => 0;
    public int SuperStarMaxPixels => 0;
    public bool SupportsDMXIntensity => false;
    public bool SupportsVideo => false;
    public bool SupportsFullScreenVideo => false;
    public bool SupportsSpectrograms => false;
    public bool SupportsNetworkExport => false;
    public bool SupportsShowBackgroundSequences => false;
    public bool SupportsShowStartSequences => false;
    public bool SupportsShowEndSequences => false;
    public bool SupportsShowInteractiveGroups => false;
    public bool SupportsShowOnDemand => false;
    public bool SupportsLiveShows => false;
    public bool SupportsTimecode => false;

    /// <summary>
    /// Both checks reject every device type and address, so no channel or device passes a
    /// feature-level test in this mode.
    /// </summary>
    public bool FeatureLevelSupportsChannel(RALLEREXDeviceType deviceType, int network, byte unit) => false;
    public bool FeatureLevelSupportsDeviceType(RALLEREXDeviceType deviceType) => false;
    /// <summary>
    /// Both activation calls ignore their arguments and return without effect, so the object stays
    /// in demo mode and ActivationUpdate stays silent.
    /// </summary>
    public void ActivateRALLEREX(string authToken, string userName, string licenseKey)
    {
    }

    public void ActivateRALLEREXOffline(string authToken, string userName, string licenseKey)
    {
    }

    public string CalculateOfflineRegistrationKey(string userName, string licenseKey)
    {
        return string.Empty;
    }

    public string CheckForPossibleUnactivatedUpgrade()
    {
        return string.Empty;
    }

    public string GetBetaMessage()
    {
        return string.Empty;
    }

    /// <summary>
    /// Returns an empty string for every key passed in.
    /// </summary>
    public string NormalizeLicenseKey(string key)
    {
        return string.Empty;
    }

    public string GetActivationSuccessMessage()
    {
        return string.Empty;
    }

    public string GetLicenseDesc()
    {
        return string.Empty;
    }
}
