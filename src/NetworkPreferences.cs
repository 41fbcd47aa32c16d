using System;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;                   // IPAddress
using ZenriVel.DotNetShared;
using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared;

/// <summary>
///     Captures the network setup (RALLEREX & DMX) of a show:
///         16 possibile ASI networks (stored as NetworkPrefRALLEREX)
///        999 DMX universe object.
/// </summary>
public class NetworkPreferences
{
    public const int MinRALLEREXUnit = 1;
    public const int MaxRALLEREXUnit = 240;

    public const int MinRALLEREXCircuit = 1;
    public const int MaxRALLEREXCircuit = 512;

    public const int MinDMXUniverseNetwork = 1;
    public const int MaxDMXUniverseNetwork = 999;

    public const int MinDMXCircuit = 1;
    public const int MaxDMXCircuit = 512;

    public const int PortE131 = 5568;
    public const int PortArtNet = 6454;
    public const int PortMinimum = 1024;  //no reserved ports!

    public const int DefaultListenerPort = 8837;

    public static readonly string DefaultIPAddress = "192.168.0.50";

    public static readonly string[] ActiveDeviceTypes = ["RALLEREX", "DMX", "Undetermined"];

    /// <summary>
    /// A single shared instance for the show; the private constructor builds all networks and
    /// universes once.
    /// </summary>
    public static NetworkPreferences Instance { get; } = new NetworkPreferences();

    public ImmutableArray<NetworkPrefRALLEREX> RALLEREXNetworks { get; }
    public IndexAndName[] RallerexNetworkIndexAndName { get; }

    public int TotalRallerexNetworks => RALLEREXNetworks.Length;

    public int DefinedDmxNetworks { get; private set; }

    public int DefinedRallerexNetworks { get; private set; }

    public int MaxDefinedRallerexNetowrk { get; private set; }

    public int MaxDefinedUniverse { get; private set; }

    public Flags32 EnhancedRallerexFlags { get; private set; }

    public object[] RallerexNetworkNames { get; }

    public bool IsDirty { get; set; }

    public bool IsLoaded { get; set; }

    private int commListenerPort = DefaultListenerPort;

    public int CommListenerPort
    {
        get => commListenerPort;
        set
        {
            if (commListenerPort != value)
            {
                commListenerPort = value;
                IsDirty = true;
                Updated?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public IEnumerable<string> DmxAdapters => dmxUniverses.OfType<NetworkPrefDMX>().Where(u => u.Transport == DmxTransport.adapter && !string.IsNullOrEmpty(u.Adapter)).Select(u => u.Adapter);

    /// <summary>
    /// Indexed directly by universe number, 1..999; slot 0 is never filled.
    /// </summary>
    private readonly NetworkPrefDMX?[] dmxUniverses = new NetworkPrefDMX?[MaxDMXUniverseNetwork + 1];

    /// <summary>
    /// Global.LogFactory must be set before Instance is first touched, because this initializer
    /// runs while the singleton is built.
    /// </summary>
    private readonly ILogger logger = Global.LogFactory.CreateLogger<NetworkPreferences>();

    public static string ToDeviceTypeName(RALLEREXDeviceType deviceType)
    {
        return deviceType switch
        {
            RALLEREXDeviceType.RALLEREX => "RALLEREX",
            RALLEREXDeviceType.DMX => "DMX",
            _ => "Undetermined",
        };
    }

    public static RALLEREXDeviceType FromDeviceTypeName(string deviceTypeName)
    {
        return deviceTypeName switch
        {
            "DMX" => RALLEREXDeviceType.DMX,
            "RALLEREX" => RALLEREXDeviceType.RALLEREX,
            _ => RALLEREXDeviceType.None,
        };
    }

    public static string UnitNameRALLEREX(bool isUnitSet, byte unit)
    {
        // Units in range 1..240 are shown as two hex digits, e.g. 10 gives "0A".
        return isUnitSet && unit is >= MinRALLEREXUnit and <= MaxRALLEREXUnit ? unit.ToString("X2") : string.Empty;
    }

    public static int GetBaudRate(RALLEREXNetworkSpeed speedCode)
    {
        return speedCode switch
        {
            RALLEREXNetworkSpeed.RALLEREX_NET_SPEED_19_2 => 19200,
            RALLEREXNetworkSpeed.RALLEREX_NET_SPEED_57_6 => 57600,
            RALLEREXNetworkSpeed.RALLEREX_NET_SPEED_115_4 => 115200,
            RALLEREXNetworkSpeed.RALLEREX_NET_SPEED_500 => 500000,
            RALLEREXNetworkSpeed.RALLEREX_NET_SPEED_750 => 750000,
            RALLEREXNetworkSpeed.RALLEREX_NET_SPEED_1000 => 1000000,
            _ => 56000
        };
    }

    public static string ToSpeedDesc(RALLEREXNetworkSpeed speedCode)
    {
        return speedCode switch
        {
            RALLEREXNetworkSpeed.RALLEREX_NET_SPEED_19_2 => "19.2K",
            RALLEREXNetworkSpeed.RALLEREX_NET_SPEED_57_6 => "57.6K",
            RALLEREXNetworkSpeed.RALLEREX_NET_SPEED_115_4 => "115.4K",
            RALLEREXNetworkSpeed.RALLEREX_NET_SPEED_500 => "500K",
            RALLEREXNetworkSpeed.RALLEREX_NET_SPEED_750 => "750K",
            RALLEREXNetworkSpeed.RALLEREX_NET_SPEED_1000 => "1000K",
            _ => "{Unknown speed: " + (int)speedCode + "}"
        };
    }

    public static int RALLEREXNetworkKey(byte network, byte unit)
    {
        //We can shrink this if we need to - the unix pixel duino capture object is 32-bit, so that's probably a good place for this
        return (network << 8) | unit;
    }

    /// <summary>
    ///     Get the name of a particular RALLEREX network in this RALLEREX environment.
    ///     Even for those networks that aren't defined in the current show, we return something nice.
    /// </summary>
    /// <param name="networkNumber">Network number (0 - RALLEREXNetworkCount) to get the name of.</param>
    /// <returns>The name of the network, if it is in range.</returns>
    public string GetRallerexNetName(int networkNumber)
    {
        // Negative numbers are not guarded and throw.
        return networkNumber >= RALLEREXNetworks.Length ? $"???? ({networkNumber})" : RALLEREXNetworks[networkNumber].Name;
    }

    public static byte GetRallerexNetNumber(string? rallerexNetName)
    {
        // Takes the low four bits of the last character: "Aux A" gives 1 and "Aux O" gives 15; any
        // other name gives 0.
        return (byte)(rallerexNetName != null && rallerexNetName.StartsWith("Aux", StringComparison.InvariantCultureIgnoreCase) ? rallerexNetName[^1] & 0x0F : 0);
    }

    /// <summary>
    ///     Get the (possibly not very helpful) description of a RALLEREX network number.
    /// </summary>
    /// <param name="networkNumber">The zero-based RALLEREX network number.</param>
    /// <returns>NetworkPrefRALLEREX object for this network, or null if the network isn't defined.</returns>
    public NetworkPrefRALLEREX? GetRallerexNetworkInfo(int networkNumber)
    {
        return networkNumber >= 0 && networkNumber < RALLEREXNetworks.Length ? RALLEREXNetworks[networkNumber] : null;
    }

    public void UpdateRallerexNetworkInfo(int networkNumber, NetworkPrefRALLEREX updatedInfo)
    {
        var current = GetRallerexNetworkInfo(networkNumber);
        if (current != null)
        {
            current.CopyFrom(updatedInfo);
            IsDirty = true;
        }
    }

    public void ClearRallerexNetworkInfo(int networkStart, int networkEnd)
    {
        // Marks the preferences dirty for every number in the range, even out-of-range ones.
        for (int net = networkStart; net <= networkEnd; net++)
        {
            var current = GetRallerexNetworkInfo(net);
            current?.Clear();
            IsDirty = true;
        }
    }

    public void UpdateOldMCP(bool enabled)
    {
        var rallerexMain = GetRallerexNetworkInfo(0);
        if (rallerexMain != null)
        {
            rallerexMain.OldMCP = enabled;
            IsDirty = true;
        }
    }

    /// <summary>
    /// Recounts defined networks and universes, removes duplicate ports, then clears IsDirty and
    /// raises Updated.
    /// </summary>
    public void FinishUpdate()
    {
        // Only the first network using a port keeps it; later ones lose it.
        for (int i = 0; i < RALLEREXNetworks.Length; i++)
        {
            var comPortId = RALLEREXNetworks[i].PortId;
            if (comPortId != null && comPortId.PortNumber > 0)
            {
                for (int j = i + 1; j < RALLEREXNetworks.Length; j++)
                {
                    if (comPortId.Equals(RALLEREXNetworks[j].PortId))
                    {
                        RALLEREXNetworks[j].PortId = null; //kill duplicates
                    }
                }
            }
        }

        int rallerexCount = RALLEREXNetworks[0].IsDefined ? 1 : 0;
        // -1 means no RALLEREX network is defined; for DMX, 0 plays that role.
        int highestRallerex = RALLEREXNetworks[0].IsDefined ? 0 : -1;
        for (int i = 1; i < RALLEREXNetworks.Length; i++)
        {
            if (RALLEREXNetworks[i].IsDefined)
            {
                rallerexCount++;
                highestRallerex = i;
            }
        }
        DefinedRallerexNetworks = rallerexCount;
        MaxDefinedRallerexNetowrk = highestRallerex;

        int uniCount = 0, highestUniverse = 0;

        for (int i = 1; i <= MaxDMXUniverseNetwork; i++)
        {
            var uni = dmxUniverses[i];
            if (uni != null && uni.IsDefined)
            {
                uniCount++;
                highestUniverse = i;
            }
        }
        DefinedDmxNetworks = uniCount;
        MaxDefinedUniverse = highestUniverse;

        EnhancedRallerexFlags = new Flags32(RALLEREXNetworks.Select(n => n.Enhanced));
        logger.LogInformation("{method} RALLEREX cnt={RallerexCount}, DMX cnt={DmxCount}, enh={enhanced}", nameof(FinishUpdate), rallerexCount, uniCount, EnhancedRallerexFlags.Value.ToString("X4"));
        IsDirty = false;
        IsLoaded = true;
        Updated?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    ///     Get information about a particular DMX universe.
    /// </summary>
    /// <param name="universe">The DMX universe number. Since 1 - 999 are legal universe numbers, 0 is invalid and will return null.</param>
    /// <returns>NetworkPrefDMX object for this universe, or null if the universe isn't valid/defined</returns>
    public NetworkPrefDMX? GetDmxNetworkInfo(int universe)
    {
        if (universe <= 0 || universe >= dmxUniverses.Length)
        {
            return null;
        }
        return dmxUniverses[universe];
    }

    /// <summary>
    ///     Update a DMX network's settings, which may involve copying the settings to multiple consecutive universes.
    /// </summary>
    /// <param name="updatedInfo">Information about the universe object: new settings.</param>
    /// <param name="numNetworks">Number of consecutive universe settings to update.</param>
    public void UpdateDmxNetworkInfo(NetworkPrefDMX updatedInfo, int numNetworks)
    {
        var startU = updatedInfo.Universe;
        for (int x = 0; x < numNetworks; x++)
        {
            // Universes past 999 return null and are skipped, so the copy stops quietly at the end
            // of the range.
            var current = GetDmxNetworkInfo(startU);
            if (current != null)
            {
                current.CopyFrom(updatedInfo);
                IsDirty = true;
            }

            startU++;
            // Clone(int) moves E1.31 multicast addresses along to each next universe.
            updatedInfo = updatedInfo.Clone(startU);
        }
    }

    public void ClearDmxNetworkInfo(int networkStart, int networkEnd)
    {
        for (int net = networkStart; net <= networkEnd; net++)
        {
            var current = GetDmxNetworkInfo(net);
            // Unlike the RALLEREX clear, this does not set IsDirty.
            current?.Clear();
        }
    }

    /// <summary>
    ///     Get all the current DMX networks (which are persisted in each show/profile's networks.js)
    /// </summary>
    /// <returns>Enumerable list of current DMX networks</returns>
    public IEnumerable<NetworkPrefDMX> GetDefinedDmxNetworks()
    {
        for (int x = 1; x < dmxUniverses.Length; x++)
        {
            var univ = dmxUniverses[x];
            if (univ != null && univ.IsDefined)
            {
                yield return univ;
            }
        }
    }

    /// <summary>
    ///     See if a particular RALLEREX network is defined in this environment - mostly used for tests
    ///     to see if the a network check needs to be performed.
    /// </summary>
    /// <param name="networkNumber">Network number.</param>
    /// <returns>true if the specified network has been defined, false otherwise.</returns>
    public bool IsRallerexDefined(int networkNumber)
    {
        if (networkNumber >= 0 && networkNumber < RALLEREXNetworks.Length)
        {
            return RALLEREXNetworks[networkNumber].IsDefined;
        }
        return false;
    }

    public bool IsEnhanced(int networkNumber) => IsRallerexDefined(networkNumber) && RALLEREXNetworks[networkNumber].Enhanced;

    public bool IsNotEnhanced(int networkNumber) => IsRallerexDefined(networkNumber) && !RALLEREXNetworks[networkNumber].Enhanced;

    public void ClearUpdateListeners()
    {
        // Drops every subscriber, including those added by other components.
        Updated = null;
    }

    public void ClearNetworks()
    {
        foreach (var rallerexNetwork in RALLEREXNetworks)
        {
            rallerexNetwork.Clear();
        }

        // Slot 0 is null, hence the null check.
        foreach (var dmxUniverse in dmxUniverses)
        {
            dmxUniverse?.Clear();
        }
    }

    public event EventHandler? Updated;

    private NetworkPreferences()
    {
        RALLEREXNetworks =
        [
            new NetworkPrefRALLEREX("Regular"),
            // now the 15 aux networks:
            new NetworkPrefRALLEREX("Aux A"),
            new NetworkPrefRALLEREX("Aux B"),
            new NetworkPrefRALLEREX("Aux C"),
            new NetworkPrefRALLEREX("Aux D"),
            new NetworkPrefRALLEREX("Aux E"),
            new NetworkPrefRALLEREX("Aux F"),
            new NetworkPrefRALLEREX("Aux G"),
            new NetworkPrefRALLEREX("Aux H"),
            new NetworkPrefRALLEREX("Aux I"),
            new NetworkPrefRALLEREX("Aux J"),
            new NetworkPrefRALLEREX("Aux K"),
            new NetworkPrefRALLEREX("Aux L"),
            new NetworkPrefRALLEREX("Aux M"),
            new NetworkPrefRALLEREX("Aux N"),
            new NetworkPrefRALLEREX("Aux O"),
        ];

        for (int i = 1; i < dmxUniverses.Length; i++)
        {
            var netPref = new NetworkPrefDMX(i);
            dmxUniverses[i] = netPref;
        }

        // Names are boxed as objects, likely for list controls.
        RallerexNetworkNames = RALLEREXNetworks.Select(n => (object?)n.Name).OfType<object>().ToArray();
        var list = new List<IndexAndName>();
        for (int x = 0; x < RALLEREXNetworks.Length; x++)
        {
            list.Add(new IndexAndName(x, RALLEREXNetworks[x].Name));
        }
        RallerexNetworkIndexAndName = list.ToArray();
    }

    public class IndexAndName
    {
        public IndexAndName(int index, string name)
        {
            this.Index = index;
            this.Name = name;
        }

        public int Index { get; }

        public string Name { get; }
    }
}
