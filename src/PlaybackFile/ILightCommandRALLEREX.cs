namespace ZenriVel.DotNetShared.PlaybackFile;

public interface ILightCommandRALLEREX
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
    /// Network and unit that address the RALLEREX controller.
    /// </summary>
    byte NetworkNumber { get; }
    byte UnitId { get; }
}
