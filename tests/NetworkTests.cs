/*
 * Checks the process-wide network preferences and the network helper methods. The preference tests
 * stage Rallerex networks or DMX universes and then call FinishUpdate. FinishUpdate settles the
 * counts, drops duplicate ports, sets the enhanced flags and raises Updated. Each of these tests
 * begins with ClearNetworks, because the shared instance keeps whatever earlier tests left in it.
 * The helper tests cover broadcast addresses, address ordering, E1.31 multicast addresses, port
 * probing and ping.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ZenriVel.DotNetShared.Tests;

/// <summary>NetworkPreferences.Instance is process-wide: its tests run one at a time.</summary>
[Collection("NetworkPreferences.Instance")]
public class NetworkPreferencesTests
{
    private readonly NetworkPreferences prefs = NetworkPreferences.Instance;

    /// <summary>
    /// Stages one network: the port, speed and enhanced flag go into a fresh info object, which is
    /// stored at the given network index. The tests read counts and flags only after FinishUpdate.
    /// </summary>
    private void UpdateRallerex(int network, int port, RALLEREXNetworkSpeed speed, bool enhanced)
    {
        var info = new NetworkPrefRALLEREX("new");
        info.Update(port, speed, enhanced, "c", false);
        prefs.UpdateRallerexNetworkInfo(network, info);
    }

    [Fact]
    public void FinishUpdateCountsNetworksDropsDuplicatePortsAndSetsEnhancedFlags()
    {
        prefs.ClearNetworks();
        UpdateRallerex(0, 3, RALLEREXNetworkSpeed.RALLEREX_NET_SPEED_500, false);
        UpdateRallerex(2, 3, RALLEREXNetworkSpeed.RALLEREX_NET_SPEED_115_4, true);
        UpdateRallerex(5, 7, RALLEREXNetworkSpeed.RALLEREX_NET_SPEED_1000, true);
        var updated = 0;
        // Counts the Updated events raised by the coming FinishUpdate; exactly one is expected.
        prefs.Updated += (_, _) => updated++;

        prefs.FinishUpdate();
        // Removes the counting handler so that later FinishUpdate calls on the shared instance no
        // longer reach it.
        prefs.ClearUpdateListeners();

        // Networks 0 and 2 both asked for port 3, and only network 0 keeps it. That leaves two
        // defined networks, 0 and 5, and the highest is 5.
        Assert.Equal((2, 5, 1), (prefs.DefinedRallerexNetworks, prefs.MaxDefinedRallerexNetowrk, updated));
        Assert.Equal(["COM 3", "(None)", "COM 7"], new[] { 0, 2, 5 }.Select(n => prefs.RALLEREXNetworks[n].PortString));
        Assert.Equal("500K", prefs.RALLEREXNetworks[0].SpeedString);
        // Network 2 keeps its enhanced bit even though its port was dropped, so bits 2 and 5 give
        // 4 + 32 = 36.
        Assert.Equal((1 << 2) | (1 << 5), prefs.EnhancedRallerexFlags.Value);
        Assert.True(prefs.IsEnhanced(5));
        Assert.False(prefs.IsDirty);

        // Clearing the whole index range and finishing leaves no networks, which reads as a
        // highest index of -1 and no enhanced bits.
        prefs.ClearRallerexNetworkInfo(0, NetworkPreferences.Instance.TotalRallerexNetworks - 1);
        prefs.FinishUpdate();
        Assert.Equal((0, -1, 0), (prefs.DefinedRallerexNetworks, prefs.MaxDefinedRallerexNetowrk, prefs.EnhancedRallerexFlags.Value));
    }

    [Fact]
    public void DmxUpdateOverSeveralUniversesMovesMulticastAddressesAlong()
    {
        prefs.ClearNetworks();
        var info = new NetworkPrefDMX(10);
        info.Update(DmxTransport.e131, string.Empty, DmxAdapterProtocol.DMXUP_RAW_DMX, DmxIPAddressType.MULTICAST,
            NetworkUtils.GetE131MulticastAddress(10).ToString(), NetworkPreferences.PortE131, false, "c");
        var unicast = new NetworkPrefDMX(998);
        unicast.Update(DmxTransport.artnet, string.Empty, DmxAdapterProtocol.DMXUP_RAW_DMX, DmxIPAddressType.SPECIFY,
            "10.0.0.9", NetworkPreferences.PortArtNet, true, "c");

        prefs.UpdateDmxNetworkInfo(info, 3);
        prefs.UpdateDmxNetworkInfo(unicast, 5); // stops at universe 999
        prefs.FinishUpdate();

        Assert.Equal(["239.255.0.10", "239.255.0.11", "239.255.0.12", "10.0.0.9", "10.0.0.9"],
            prefs.GetDefinedDmxNetworks().Select(u => u.IPAddress));
        // The three multicast copies plus universes 998 and 999 make five defined universes.
        Assert.Equal((5, 999), (prefs.DefinedDmxNetworks, prefs.MaxDefinedUniverse));
        // The protocol string of a copy shows its transport, its address type and, in brackets,
        // the port it was given.
        Assert.Equal("E1.31 (Multi) [5568]", prefs.GetDmxNetworkInfo(11)!.ProtocolString);

        // Clearing from 1 up to MaxDMXUniverseNetwork covers every universe staged above.
        prefs.ClearDmxNetworkInfo(1, NetworkPreferences.MaxDMXUniverseNetwork);
        prefs.FinishUpdate();
        Assert.Equal(0, prefs.DefinedDmxNetworks);
    }

    [Fact]
    public void ClonesOfADefinedDmxOutputStayDefined()
    {
        var info = new NetworkPrefDMX(4);
        info.Update(DmxTransport.adapter, "COM5", DmxAdapterProtocol.DMXUP_ENTTEC_DMX_USB_PRO, DmxIPAddressType.SPECIFY,
            string.Empty, 0, false, "c");

        // Both the plain copy and the copy moved to universe 5 stay defined for an adapter output
        // that has no IP address.
        Assert.True(info.Clone().IsDefined);
        Assert.True(info.Clone(5).IsDefined);
    }

    [Fact]
    public void BaudRateOf57KSpeedIs57600()
    {
        Assert.Equal(57600, NetworkPreferences.GetBaudRate(RALLEREXNetworkSpeed.RALLEREX_NET_SPEED_57_6));
    }

    [Theory]
    [InlineData(0, "Regular")]
    [InlineData(3, "Aux C")]
    [InlineData(16, "???? (16)")]
    public void RallerexNetNames(int network, string name)
    {
        // Index 3 names the third auxiliary network. Index 16 is past the named ones, so the name
        // falls back to question marks followed by the number.
        Assert.Equal(name, prefs.GetRallerexNetName(network));
    }
}

public class NetworkUtilsTests
{
    [Fact]
    public void LocalInterfacesAreIPv4EthernetOrWifi()
    {
        // Also passes on a machine with no such interfaces, since an empty list satisfies
        // Assert.All.
        Assert.All(NetworkUtils.GetAllIpAddressesOnLocalMachine(), i =>
        {
            Assert.Equal(AddressFamily.InterNetwork, i.IPAddress.AddressFamily);
            Assert.Contains(i.InterfaceType, new[] { NetworkInterfaceType.Ethernet, NetworkInterfaceType.Wireless80211 });
        });
    }

    [Theory]
    [InlineData("192.168.1.20", "255.255.255.0", "192.168.1.255")]
    [InlineData("10.1.2.3", "255.255.0.0", "10.1.255.255")]
    public void BroadcastAddressFromAddressAndMask(string address, string mask, string broadcast)
    {
        var info = new NetworkUtils.InterfaceInfo(IPAddress.Parse(address), IPAddress.Parse(mask), NetworkInterfaceType.Ethernet, null, []);

        Assert.Equal(IPAddress.Parse(broadcast), info.GetBroadcastAddress());
    }

    [Fact]
    public void BroadcastAddressRefusesMaskOfOtherLength()
    {
        // A 16-byte IPv6 mask cannot be paired with a 4-byte IPv4 address.
        var info = new NetworkUtils.InterfaceInfo(IPAddress.Parse("10.1.2.3"), IPAddress.IPv6Loopback, NetworkInterfaceType.Ethernet, null, []);

        Assert.Throws<ArgumentException>(() => info.GetBroadcastAddress());
    }

    [Fact]
    public void IPAddressCompareOrdersByFamilyThenBytesWithNullLast()
    {
        var list = new List<IPAddress?> { null, IPAddress.Parse("10.0.0.10"), IPAddress.IPv6Loopback, IPAddress.Parse("10.0.0.2"), IPAddress.Parse("9.255.255.255") };

        list.Sort(new NetworkUtils.IPAddressComparer());

        Assert.Equal(["9.255.255.255", "10.0.0.2", "10.0.0.10", "::1", null], list.Select(a => a?.ToString()));
    }

    [Fact]
    public void E131MulticastAddressHoldsTheUniverse()
    {
        // Universe 300 is 1 × 256 + 44, so its high and low bytes fill the last two octets.
        Assert.Equal(IPAddress.Parse("239.255.1.44"), NetworkUtils.GetE131MulticastAddress(300));
    }

    [Fact]
    public void FindFreePortSkipsPortsInUse()
    {
        // Port 0 lets the system pick a free UDP port, which stays bound until the client is
        // disposed.
        using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var used = ((IPEndPoint)udp.Client.LocalEndPoint!).Port;

        Assert.True(NetworkUtils.IsPortInUse(used));
        // With a single candidate port that is taken, no free port is found and 0 comes back. With
        // two candidates, a different port is returned.
        Assert.Equal(0, NetworkUtils.FindFreePort(used, 1));
        Assert.NotEqual(used, NetworkUtils.FindFreePort(used, 2));
    }

    [Fact]
    public async Task PingsLoopback()
    {
        // Loopback must answer within the two-second timeout.
        Assert.True(await NetworkUtils.PingHostAsync(IPAddress.Loopback, 2000));
    }
}
