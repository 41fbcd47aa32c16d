/*
 * Holds one named network port preference (COM port, speed, enhanced flag, comment, legacy flag)
 * plus display strings derived from those values. Update and CopyFrom change the settings, Clone
 * copies them and Clear resets them. IsRunning records each real change in a flag that
 * GetAndResetIsRunningChanged reads and clears atomically, so a poller sees each change once.
 */
using System.Diagnostics.CodeAnalysis;
using ZenriVel.DotNetShared.RALLEREX.Hardware.NetworkControllers;

namespace ZenriVel.DotNetShared;

public class NetworkPrefRALLEREX
{
    public NetworkPrefRALLEREX( string name )
    {
        Name = name;
    }

    public void Update(int portNumber, RALLEREXNetworkSpeed speed, bool enhanced, string comment, bool oldMCP)
    {
        // A port number of zero or below means no port, so IsDefined becomes false and PortNumber
        // reports 0.
        PortId = portNumber <= 0? null : new ComPortId((byte)portNumber);
        SpeedCode = speed;
        Enhanced = enhanced;
        Comment = comment;
        OldMCP = oldMCP;
    }

    public string Name { get; }

    public ComPortId? PortId { get; internal set; }

    public int PortNumber => PortId?.PortNumber ?? 0;

    public RALLEREXNetworkSpeed SpeedCode { get; private set; }

    public bool Enhanced { get; private set; }

    public string? Comment { get; private set; }

    public bool IsDefined => PortId != null;

    public bool OldMCP { get; internal set; }

    private bool isRunning;

    public string PortString => PortId != null
        ? $"COM {PortId.PortNumber}"
        : "(None)";

    public string SpeedString => NetworkPreferences.ToSpeedDesc( SpeedCode );

    public string EnhancedString => Enhanced
        ? "Enhanced"
        : string.Empty;

    public bool IsRunning
    {
        get => isRunning;
        set
        {
            if( isRunning != value )
            {
                isRunning = value;
                // The flag is raised only when the value really changes, and it stays raised until
                // GetAndResetIsRunningChanged clears it.
                Interlocked.Exchange( ref isRunningChanged, 1 );
            }
        }
    }

    private int isRunningChanged;

    /// <summary>
    /// gets whether this instance's IsRunning property has changed and then resets that flag.
    /// </summary>
    public bool GetAndResetIsRunningChanged()
        => Interlocked.Exchange( ref isRunningChanged, 0 ) != 0;

    public string? InUseMessage { get; set; }

    public void CopyFrom( NetworkPrefRALLEREX other )
    {
        if( other == null ) return;

        // CopyFrom leaves Name, OldMCP, IsRunning and InUseMessage untouched, whereas Clone also
        // copies OldMCP.
        PortId = other.PortId;
        SpeedCode = other.SpeedCode;
        Enhanced = other.Enhanced;
        Comment = other.Comment;
    }

    public NetworkPrefRALLEREX Clone()
        => new( Name )
        {
            PortId = PortId,
            SpeedCode = SpeedCode,
            Enhanced = Enhanced,
            Comment = Comment,
            OldMCP = OldMCP,
        };

    internal void Clear()
    {
        PortId = null;
        SpeedCode = 0;
        Enhanced = false;
        Comment = string.Empty;
        // Going through the IsRunning setter means clearing an entry that was running also raises
        // the changed flag.
        IsRunning = false;
    }
}
