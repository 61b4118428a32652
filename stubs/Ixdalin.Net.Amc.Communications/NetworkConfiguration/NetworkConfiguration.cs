// Stand-in for the maker's AMC network configuration (Ixdalin.Net.Amc.Communications.
// NetworkConfiguration): stores a simulated device's network settings; with DHCP off the device
// moves to its static address. No socket is opened.
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Net.Amc.Communications.NetworkConfiguration
{
    /// <summary>A device's network settings; an address not given is 0.0.0.0.</summary>
    public sealed class NetworkSettings
    {
        /// <summary>Creates the settings.</summary>
        public NetworkSettings(string hostname, bool useDhcp, IPAddress staticAddress, int port, bool useGateway,
            IPAddress gatewayAddress, IPAddress subnetMask)
        {
            Hostname = hostname ?? throw new ArgumentNullException(nameof(hostname));
            UseDhcp = useDhcp;
            StaticAddress = staticAddress ?? IPAddress.Any;
            Port = port;
            UseGateway = useGateway;
            GatewayAddress = gatewayAddress ?? IPAddress.Any;
            SubnetMask = subnetMask ?? IPAddress.Any;
        }

        public string Hostname { get; }

        public bool UseDhcp { get; }

        public IPAddress StaticAddress { get; }

        public int Port { get; }

        public bool UseGateway { get; }

        public IPAddress GatewayAddress { get; }

        public IPAddress SubnetMask { get; }
    }

    /// <summary>Changes a device's network settings.</summary>
    public sealed class NetworkConfigurationClient
    {
        private readonly string _serialNumber;
        private readonly IAmcLogger _logger;

        internal NetworkConfigurationClient(string serialNumber, IAmcLogger logger)
        {
            _serialNumber = serialNumber;
            _logger = logger;
        }

        /// <summary>
        /// Stores the settings; the device then listens on their port, and at their static
        /// address when DHCP is off.
        /// </summary>
        public Task ChangeNetworkSettingsAsync(NetworkSettings settings, CancellationToken cancellationToken)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));
            cancellationToken.ThrowIfCancellationRequested();
            _logger?.Log($"NetworkConfiguration: change network settings of {_serialNumber}");

            SimulatedDevices.Update(_serialNumber, device =>
            {
                var address = settings.UseDhcp ? IPEndPoint.Parse(device.Endpoint).Address : settings.StaticAddress;
                device.NetworkSettings = settings;
                device.Endpoint = new IPEndPoint(address, settings.Port).ToString();
            });
            return Task.CompletedTask;
        }
    }

    /// <summary>Creates network configuration sessions.</summary>
    public sealed class NetworkConfigurationClientFactory
    {
        private readonly IAmcLogger _logger;
        private readonly IDeviceCommunicationKeyProvider _keyProvider;

        /// <summary>A factory that logs nothing.</summary>
        public NetworkConfigurationClientFactory(IDeviceCommunicationKeyProvider keyProvider)
        {
            _keyProvider = keyProvider ?? throw new ArgumentNullException(nameof(keyProvider));
        }

        /// <summary>A factory that logs each request.</summary>
        public NetworkConfigurationClientFactory(IAmcLogger logger, IDeviceCommunicationKeyProvider keyProvider)
            : this(keyProvider)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>Opens an authenticated session to the device at the endpoint.</summary>
        public async Task<IClientSession<NetworkConfigurationClient>> CreateClientSessionAsync(EndPoint endpoint, CancellationToken cancellationToken) =>
            new ClientSession<NetworkConfigurationClient>(new NetworkConfigurationClient(
                await SimulatedDevices.OpenSessionAsync(endpoint, _keyProvider, _logger, "NetworkConfiguration", cancellationToken).ConfigureAwait(false), _logger));
    }
}
