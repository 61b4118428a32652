using System.Net;

namespace Ixdalin.AMCIPConfig.Contracts.Models
{
    /// <summary>
    /// Network settings of a device, as given to plugins.
    /// </summary>
    public sealed class NetworkSettings
    {
        public NetworkSettings(string hostname, int port, bool useDHCP, IPAddress staticAddress,
            bool useGateway, IPAddress subnetMask, IPAddress gatewayAddress)
        {
            Hostname = hostname;
            Port = port;
            UseDHCP = useDHCP;
            StaticAddress = staticAddress;
            UseGateway = useGateway;
            SubnetMask = subnetMask;
            GatewayAddress = gatewayAddress;
        }

        public string Hostname { get; }

        public int Port { get; }

        public bool UseDHCP { get; }

        public IPAddress StaticAddress { get; }

        public bool UseGateway { get; }

        public IPAddress SubnetMask { get; }

        public IPAddress GatewayAddress { get; }
    }
}
