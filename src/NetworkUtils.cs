using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace ZenriVel.DotNetShared;

// http://stackoverflow.com/questions/6803073/get-local-ip-address/8724423#8724423

[System.Reflection.Obfuscation( Feature = "preset(maximum)", Exclude = false )]
public static class NetworkUtils
{
    /// <summary>
    /// Gets the IP addresses of the local machine (ignoring loopkback),
    /// together with network mask, the interface type (wired or wi-fi), and description of the network interface.
    /// </summary>
    /// <returns>A sequence containing interface information such as IP adddress, mask, description, etc.</returns>
    public static IEnumerable<InterfaceInfo> GetAllIpAddressesOnLocalMachine()
    {
        // Only Wi-Fi and Ethernet interfaces are listed, which leaves out loopback, tunnel and
        // other interface types.
        foreach( NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces() )
        {
            if( ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211
                || ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet )
            {
                IPInterfaceProperties properties = ni.GetIPProperties();
                foreach( UnicastIPAddressInformation addr in properties.UnicastAddresses )
                {
                    if( addr.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork )
                    {
                        // On Windows, addresses that are not DNS-eligible are skipped; on other
                        // platforms that check is not applied at all.
                        if( RuntimeInformation.IsOSPlatform( OSPlatform.Windows ) && !addr.IsDnsEligible )
                        {
                            continue;
                        }

                        // The gateway list is rebuilt for each address of the same interface, and
                        // only IPv4 gateways are kept.
                        IPAddress[] addrs = properties.GatewayAddresses.Select( g => g.Address )
                                                      .Where( a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork )
                                                      .ToArray();
                        yield return new InterfaceInfo( addr.Address, addr.IPv4Mask, ni.NetworkInterfaceType, ni.Description, addrs );
                    }
                }
            }
        }
    }

    public record InterfaceInfo(
        IPAddress IPAddress,
        IPAddress? Mask,
        NetworkInterfaceType InterfaceType,
        string? Description,
        IPAddress[] Gateways)
    {
        /// <summary>
        /// Two spaces separate the address from the description; a null description leaves just the
        /// address and the spaces.
        /// </summary>
        public string? AddressAndDescription => this.IPAddress?.ToString() + "  " + this.Description;

        /// <summary>
        /// get a broadcast address for this instance.
        /// </summary>
        /// <returns>a broacast address.</returns>
        /// <exception cref="System.ArgumentException">the address and the mask are not of equal length.</exception>
        public IPAddress GetBroadcastAddress()
        {
            byte[] addressBytes = IPAddress.GetAddressBytes();
            // Mask is nullable, so this call fails when no mask was reported.
            byte[] subnetBytes = Mask.GetAddressBytes();

            if( addressBytes.Length != subnetBytes.Length )
            {
                throw new ArgumentException( "Lengths of IP address and subnet mask do not match." );
            }

            byte[] broadcastAddress = new byte[addressBytes.Length];

            for( int i = 0; i < broadcastAddress.Length; i++ )
            {
                broadcastAddress[i] = (byte)( addressBytes[i] | ( subnetBytes[i] ^ 255 ) );
            }

            return new IPAddress( broadcastAddress );
        }
    }

    public class IPAddressComparer : Comparer<IPAddress>
    {
        public override int Compare( IPAddress? x, IPAddress? y )
        {
            return IPAddressCompare( x, y );
        }
    }

    public static bool IsPortInUse( int portNumber )
    {
        // Only UDP listeners are checked, so a port held by TCP alone counts as free.
        return IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners().Any( p => p.Port == portNumber );
    }

    public static int FindFreePort( int startingAtPort, int numberOfPortsToCheck )
    {
        // The listener snapshot can become outdated before the caller binds, so the port is free
        // only at the moment of the check.
        var activePorts = IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners().Select( p => p.Port );
        // Returns 0 when every port in the range is taken, since FirstOrDefault gives the default
        // int.
        return Enumerable.Range( startingAtPort, numberOfPortsToCheck ).Except( activePorts ).FirstOrDefault();
    }

    public static IPAddress GetE131MulticastAddress( int universe )
    {
        return new IPAddress( [ 239, 255, (byte)( universe >> 8 ), (byte)( universe & 0x00FF ) ] );
    }

    public static bool PingHost( string nameOrAddress )
    {
        bool pingable = false;
        Ping? pinger = null;

        try
        {
            pinger = new Ping();
            // Uses the default Ping timeout and blocks the caller until a reply arrives or the
            // timeout ends.
            PingReply reply = pinger.Send( nameOrAddress );
            pingable = reply.Status == IPStatus.Success;
        }
        catch( PingException )
        {
            // Discard PingExceptions and return false;
        }
        finally
        {
            pinger?.Dispose();
        }

        return pingable;
    }

    public static async Task<bool> PingHostAsync( IPAddress address, int timeout )
    {
        bool pingable = false;
        Ping? pinger = null;

        try
        {
            pinger = new Ping();
            // ConfigureAwait(false) means the code after the await does not return to the caller's
            // synchronization context.
            PingReply reply = await pinger.SendPingAsync( address, timeout ).ConfigureAwait( false );
            pingable = reply.Status == IPStatus.Success;
        }
        catch( PingException )
        {
            // Discard PingExceptions and return false;
        }
        finally
        {
            pinger?.Dispose();
        }

        return pingable;
    }

    /// <summary>
    /// Compares two IP addresses.
    /// Returns an integer indicating the relative sort order of the two addresses (negative if x comes before y, 0 if x is the same as y, positive if x comes after y)
    /// where a null address comes after any other address, and other addresses are ordered by address family (IPv4/IPv6) and then by their bytes.
    /// </summary>
    /// <param name="x">the first address to compare.</param>
    /// <param name="y">the second address to compare.</param>
    public static int IPAddressCompare( IPAddress? x, IPAddress? y )
    {
        // If they are the same instance, or are both null, return zero.
        if( ReferenceEquals( x, y ) )
        {
            return 0;
        }

        if( x == null )
        {
            // Null sorts after every non-null address.
            return 1;
        }

        if( y == null )
        {
            return -1;
        }

        // Addresses of different families are ordered by the AddressFamily enum value before any
        // bytes are compared.
        int v = x.AddressFamily.CompareTo( y.AddressFamily );
        if( v != 0 )
        {
            return v;
        }

        byte[] xb = x.GetAddressBytes();
        byte[] yb = y.GetAddressBytes();
        int len = Math.Min( xb.Length, yb.Length );
        for( int i = 0; i < len; ++i )
        {
            int r = xb[i].CompareTo( yb[i] );
            if( r != 0 )
            {
                return r;
            }
        }

        // When the shared prefix is equal, the shorter byte array sorts first.
        return xb.Length.CompareTo( yb.Length );
    }

    /// <summary>
    /// opens a web page using the OS.
    /// </summary>
    /// <param name="url">the url to process.</param>
    public static Process? OpenWebPage( string url )
    {
        // UseShellExecute lets the OS open the URL with the default handler. It can return null
        // when no new process is started.
        return Process.Start( new ProcessStartInfo
        {
            FileName = url,
            UseShellExecute = true,
        } );
    }
}
