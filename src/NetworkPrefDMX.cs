/*
 * Holds one DMX universe's output settings: the universe number is fixed at construction, and the
 * other settings change only through Update, CopyFrom, Clear or the Clone initializers. IsDefined
 * is derived from the transport, and it is true when the field that transport uses is non-blank.
 * IsRunning records changes in a flag that a poller reads and clears with
 * GetAndResetIsRunningChanged. AdapterString and ProtocolString build display text from the same
 * settings.
 */
using System.Net;
using System.Threading;

namespace ZenriVel.DotNetShared;

/// <summary>
///     Describes a DMX output network.
///     Note: A universe is not needed to specify a DMX IP address; however, an adapter specification is needed
///           for an OpenDMX output, so in that regard, the universe in the adapter is ignored.
/// </summary>
public class NetworkPrefDMX
{
    /// <summary>
    /// Only Universe is set here, so the string settings stay null and IsDefined stays false until
    /// Update, CopyFrom or Clear runs.
    /// </summary>
    public NetworkPrefDMX(int universe)
    {
        Universe = universe;
    }

    public void Update(DmxTransport transport, string adapter, DmxAdapterProtocol adapterProtocol, DmxIPAddressType ipAddressType,
                       string ipAddress, int port, bool adjustArtNetUniv, string comment)
    {
        Transport = transport;
        Adapter = adapter;
        AdapterProtocol = adapterProtocol;
        IPType = ipAddressType;
        IPAddress = ipAddress;
        Port = port;
        AdjustArtNetUniv = adjustArtNetUniv;
        Comment = comment;
        // Update and CopyFrom recompute IsDefined; Clone copies it.
        UpdateIsDefined();
    }

    public int Universe { get; }

    public DmxTransport Transport { get; private set; }

    public string Adapter { get; private set; }

    public DmxAdapterProtocol AdapterProtocol { get; private set; }

    public string Comment { get; private set; }

    public DmxIPAddressType IPType { get; private set; }

    public string IPAddress { get; private set; }

    public int Port { get; private set; }

    public bool AdjustArtNetUniv { get; private set; }

    public bool IsDefined { get; private set; }

    private bool isRunning;

    public bool IsRunning
    {
        get => isRunning;
        set
        {
            // The flag is raised only when the value really differs, so setting true twice leaves
            // a single pending change.
            if (isRunning != value)
            {
                isRunning = value;
                // Interlocked.Exchange keeps this write atomic with the exchange in
                // GetAndResetIsRunningChanged, so a change made during a poll is not lost.
                Interlocked.Exchange(ref isRunningChanged, 1);
            }
        }
    }

    private int isRunningChanged;

    /// <summary>
    /// Reads and clears the flag in one atomic step, so only one caller sees each pending change;
    /// for example, false to true to false before a poll gives true once, then false.
    /// </summary>
    public bool GetAndResetIsRunningChanged() => Interlocked.Exchange(ref isRunningChanged, 0) != 0;

    public string AdapterString
    {
        get
        {
             // Adapter transport shows the adapter name, or "(None)" when it is blank; every other
             // transport shows IPAddress as is.
             if (Transport == DmxTransport.adapter)
             {
                return string.IsNullOrWhiteSpace(Adapter) ? "(None)" : Adapter;
             }
             return IPAddress;
        }
    }

    public string ProtocolString
    {
        get
        {
            if (Transport == DmxTransport.adapter)
            {
                if (string.IsNullOrWhiteSpace(Adapter))
                {
                    // A blank adapter gives empty protocol text rather than a protocol name.
                    return string.Empty;
                }
                return AdapterProtocol switch
                {
                    DmxAdapterProtocol.DMXUP_ENTTEC_DMX_USB_PRO => "Enttec DMX PRO",
                    DmxAdapterProtocol.DMXUP_LYNX => "Lynx (DIY)",
                    _ => "Open DMX (raw)"
                };
            }

            // For example, Art-Net with AdjustArtNetUniv set, MULTICAST and port 6454 gives
            // "Art-Net* (Multi) [6454]".
            string protocolPrefix = Transport switch
            {
                DmxTransport.e131 => "E1.31 ",
                DmxTransport.artnet => "Art-Net" + (AdjustArtNetUniv ? "*" : string.Empty) + " ",
                _ => string.Empty,
            };

            string ipTypeModifier = IPType switch
            {
                DmxIPAddressType.MULTICAST => "(Multi) ",
                DmxIPAddressType.LOCAL_LOOP_BACK => "(Local) ",
                _ => string.Empty
            };

            return protocolPrefix + ipTypeModifier + "[" + Port.ToString() + "]";
        }
    }

    public NetworkPrefDMX Clone()
    {
        return new NetworkPrefDMX(Universe)
               {
                   Transport = Transport,
                   IPType = IPType,
                   IPAddress = IPAddress,
                   Port = Port,
                   Adapter = Adapter,
                   AdapterProtocol = AdapterProtocol,
                   AdjustArtNetUniv = AdjustArtNetUniv,
                   Comment = Comment,
                   IsDefined = IsDefined
               };
    }

    /// <summary>
    /// Used by NetworkPreferences.UpdateDmxNetworkInfo to step settings across consecutive
    /// universes; only an E1.31 multicast address is recomputed for the new universe, and every
    /// other value, IsDefined included, is copied unchanged.
    /// </summary>
    public NetworkPrefDMX Clone(int universe)
    {
        string ipaddr = IPAddress;
        if (Transport == DmxTransport.e131 && IPType == DmxIPAddressType.MULTICAST)
        {
            ipaddr = NetworkUtils.GetE131MulticastAddress(universe).ToString();
        }
        return new NetworkPrefDMX(universe)
               {
                   Transport = Transport,
                   IPType = IPType,
                   IPAddress = ipaddr,
                   Port = Port,
                   Adapter = Adapter,
                   AdapterProtocol = AdapterProtocol,
                   AdjustArtNetUniv = AdjustArtNetUniv,
                   Comment = Comment,
                   IsDefined = IsDefined
               };
    }

    /// <summary>
    /// Universe is not copied, so this object keeps its own number even when the source belongs to
    /// another universe.
    /// </summary>
    public void CopyFrom(NetworkPrefDMX other)
    {
        Transport = other.Transport;
        Adapter = other.Adapter;
        AdapterProtocol = other.AdapterProtocol;
        IPType = other.IPType;
        IPAddress = other.IPAddress;
        Port = other.Port;
        AdjustArtNetUniv = other.AdjustArtNetUniv;
        Comment = other.Comment;
        UpdateIsDefined();
    }

    /// <summary>
    /// Resets to an adapter transport with raw DMX and empty strings, so IsDefined becomes false;
    /// going through the IsRunning property raises the change flag if the output was running.
    /// </summary>
    internal void Clear()
    {
        Transport = DmxTransport.adapter;
        Adapter = string.Empty;
        AdapterProtocol = DmxAdapterProtocol.DMXUP_RAW_DMX;
        IPAddress = string.Empty;
        IPType = DmxIPAddressType.SPECIFY;
        Port = 0;
        AdjustArtNetUniv = false;
        Comment = string.Empty;
        IsDefined = false;
        IsRunning = false;
    }

    /// <summary>
    /// Adapter transport needs a non-blank Adapter, and any other transport needs a non-blank
    /// IPAddress.
    /// </summary>
    private void UpdateIsDefined()
    {
        IsDefined = Transport == DmxTransport.adapter ? !string.IsNullOrWhiteSpace(Adapter) : !string.IsNullOrWhiteSpace(IPAddress);
    }
}
