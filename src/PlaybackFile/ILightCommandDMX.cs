namespace ZenriVel.DotNetShared.PlaybackFile;

public interface ILightCommandDMX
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
    /// Target DMX universe for this command.
    /// </summary>
    short Universe { get; }
}
