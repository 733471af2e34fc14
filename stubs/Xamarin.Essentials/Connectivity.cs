// Stand-in for Xamarin.Essentials.Connectivity: the network state is read from this machine's
// network interfaces.
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public static class Connectivity
    {
        /// <summary>
        /// Internet when an interface that is up has a gateway, Local when interfaces are up
        /// without one, None otherwise.
        /// </summary>
        public static NetworkAccess NetworkAccess
        {
            get
            {
                try
                {
                    var up = NetworkInterface.GetAllNetworkInterfaces()
                        .Where(n => n.OperationalStatus == OperationalStatus.Up
                                 && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                 && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                        .ToList();
                    if (up.Count == 0)
                        return NetworkAccess.None;
                    return up.Any(n => n.GetIPProperties().GatewayAddresses.Count > 0) ? NetworkAccess.Internet : NetworkAccess.Local;
                }
                catch (NetworkInformationException)
                {
                    return NetworkAccess.Unknown;
                }
            }
        }
    }
}
