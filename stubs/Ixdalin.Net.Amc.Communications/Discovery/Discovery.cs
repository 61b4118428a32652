// Stand-in for the maker's AMC discovery (Ixdalin.Net.Amc.Communications.Discovery): a discovery
// reports every simulated device (or the one at the given endpoint) as a broadcast discovery
// would, then listens until it is cancelled. No socket is opened.
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reactive.Subjects;
using System.Security;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Net.Amc.Communications.NetworkConfiguration;

namespace Ixdalin.Net.Amc.Communications.Discovery
{
    /// <summary>What a device can do.</summary>
    public sealed class AmcCapabilities
    {
        [JsonConstructor]
        internal AmcCapabilities(bool canChangePort, bool canSetGateway, bool usesSecureCommunicationModel)
        {
            CanChangePort = canChangePort;
            CanSetGateway = canSetGateway;
            UsesSecureCommunicationModel = usesSecureCommunicationModel;
        }

        public bool CanChangePort { get; }

        public bool CanSetGateway { get; }

        public bool UsesSecureCommunicationModel { get; }
    }

    /// <summary>The security state a device announces.</summary>
    public sealed class AmcSecurityDetail
    {
        internal AmcSecurityDetail(SecureString legacyPassword, bool hasCustomKey)
        {
            LegacyPassword = legacyPassword;
            HasCustomKey = hasCustomKey;
        }

        public SecureString LegacyPassword { get; }

        /// <summary>True when the device holds a key of the user's: a custom key, or a legacy password.</summary>
        public bool HasCustomKey { get; }
    }

    /// <summary>A device that answered a discovery.</summary>
    public sealed class DiscoveredAmcDevice
    {
        internal DiscoveredAmcDevice(SimulatedDevice device)
        {
            MacAddress = PhysicalAddress.Parse(device.MacAddress);
            SerialNumber = device.SerialNumber;
            CurrentIpEndpoint = IPEndPoint.Parse(device.Endpoint);
            NetworkSettings = device.NetworkSettings;
            Capabilities = device.Capabilities;

            SecurityDetail = new AmcSecurityDetail(
                device.LegacyPassword == null ? null : new NetworkCredential(string.Empty, device.LegacyPassword).SecurePassword,
                device.CustomKey != null || device.LegacyPassword != null);
        }

        public PhysicalAddress MacAddress { get; }

        public string SerialNumber { get; }

        public IPEndPoint CurrentIpEndpoint { get; }

        public NetworkSettings NetworkSettings { get; }

        public AmcCapabilities Capabilities { get; }

        public AmcSecurityDetail SecurityDetail { get; }
    }

    /// <summary>Discovers devices.</summary>
    public sealed class AmcDiscoveryClient
    {
        private readonly Subject<DiscoveredAmcDevice> _discovered = new Subject<DiscoveredAmcDevice>();
        private readonly IPEndPoint _endpoint;
        private readonly IAmcLogger _logger;

        internal AmcDiscoveryClient(IPEndPoint endpoint, IAmcLogger logger)
        {
            _endpoint = endpoint;
            _logger = logger;
        }

        /// <summary>Each device that answers.</summary>
        public IObservable<DiscoveredAmcDevice> WhenAmcDiscovered => _discovered;

        /// <summary>
        /// Reports every device (or the one at the session's endpoint), then listens until the
        /// token is cancelled.
        /// </summary>
        public async Task DiscoverAmcAsync(CancellationToken cancellationToken)
        {
            _logger?.Log($"Discovery: discover {(object)_endpoint ?? "all devices"}");
            foreach (var device in SimulatedDevices.Load().Where(d => _endpoint == null || d.IsAt(_endpoint)))
            {
                cancellationToken.ThrowIfCancellationRequested();
                _discovered.OnNext(new DiscoveredAmcDevice(device));
            }

            await Task.Delay(Timeout.Infinite, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>Creates discovery sessions.</summary>
    public sealed class AmcDiscoveryClientFactory
    {
        private readonly IAmcLogger _logger;

        /// <summary>A factory that logs nothing.</summary>
        public AmcDiscoveryClientFactory()
        {
        }

        /// <summary>A factory that logs each request.</summary>
        public AmcDiscoveryClientFactory(IAmcLogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Opens a discovery session for all devices, or for the one at the endpoint when given.
        /// </summary>
        public Task<IClientSession<AmcDiscoveryClient>> CreateClientSessionAsync(CancellationToken cancellationToken, IPEndPoint endpoint)
        {
            cancellationToken.ThrowIfCancellationRequested();
            _logger?.Log($"Discovery: open session to {(object)endpoint ?? "broadcast"}");
            return Task.FromResult<IClientSession<AmcDiscoveryClient>>(
                new ClientSession<AmcDiscoveryClient>(new AmcDiscoveryClient(endpoint, _logger)));
        }
    }
}
