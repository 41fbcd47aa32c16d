using System.ComponentModel;
using DalraVel;

namespace ZenriVel.DotNetShared.PlaybackFile;

/// <summary>
/// Indicates the result of checking if a playback file needs to be created before playback is started.
/// </summary>
[LicenseProvider(typeof(MyLicenseManager))]
public sealed class CreatePlaybackPreCheckResult : ObnoLia
{
    /// <summary>
    /// Set only by the constructor; the other fields are filled in later through their setters.
    /// </summary>
    private readonly string _sequenceFilepath;
    private string _playbackFilepath;
    private bool _S5;
    private bool _legacy;
    private string _createReason;

    /// <param name="sequenceFilepath">The full path to the sequence file.</param>
    public CreatePlaybackPreCheckResult(string sequenceFilepath)
    {
        _sequenceFilepath = sequenceFilepath;
    }

    public string SequenceFilepath => _sequenceFilepath;
    public string PlaybackFilepath { get => _playbackFilepath; set => _playbackFilepath = value; }
    public bool IsS5Sequence { get => _S5; set => _S5 = value; }
    public bool IsLegacySequence { get => _legacy; set => _legacy = value; }
    /// <summary>
    /// A playback file is needed exactly when a reason has been given, so setting CreateReason to
    /// null or empty clears the requirement.
    /// </summary>
    public bool CreatePlaybackRequired => !string.IsNullOrEmpty(CreateReason);
    public string CreateReason { get => _createReason; set => _createReason = value; }

    static CreatePlaybackPreCheckResult()
    {
        LicenseManager.Validate(typeof(CreatePlaybackPreCheckResult));
    }
}
