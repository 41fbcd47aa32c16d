namespace ZenriVel.DotNetShared.PlaybackFile;

/// <summary>
///     Distinguish a Playback Light Command
/// </summary>
public interface ILightCommand
{
    /// <summary>
    ///     The time to send the commmand
    /// </summary>
    short SendTime { get; }

    /// <summary>
    ///     The command to send
    /// </summary>
    short CommandCode { get; }

    /// <summary>
    /// Description of inherted or to look at in debugger
    /// </summary>
    string Description { get; }

    /// <summary>
    /// When true, the master dimmer scales this command.
    /// </summary>
    bool MasterDimmable { get; }

    /// <summary>
    ///     Save the LightCommand into a playback file
    /// </summary>
    void Save(BinaryWriter writer);
}
