// Stand-in for the maker's AMC key management (Ixdalin.Net.Amc.Communications.KeyManagement):
// sets or clears a simulated device's key; a secure device stores the derived master key, a
// legacy device the password the bytes spell (UTF-8). No socket is opened.
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Net.Amc.Communications.KeyManagement
{
    /// <summary>Changes a device's credential.</summary>
    public interface IKeyManagementClient
    {
        /// <summary>Sets the device's key: a derived master key, or a legacy password's bytes.</summary>
        Task ChangeCredentialAsync(byte[] credential, CancellationToken cancellationToken);

        /// <summary>Removes the device's key.</summary>
        Task ClearCredentialAsync(CancellationToken cancellationToken);
    }

    /// <summary>Changes a simulated device's credential.</summary>
    internal sealed class KeyManagementClient : IKeyManagementClient
    {
        private readonly string _serialNumber;
        private readonly IAmcLogger _logger;

        public KeyManagementClient(string serialNumber, IAmcLogger logger)
        {
            _serialNumber = serialNumber;
            _logger = logger;
        }

        public Task ChangeCredentialAsync(byte[] credential, CancellationToken cancellationToken)
        {
            if (credential == null) throw new ArgumentNullException(nameof(credential));
            cancellationToken.ThrowIfCancellationRequested();
            _logger?.Log($"KeyManagement: change credential of {_serialNumber}");

            SimulatedDevices.Update(_serialNumber, device =>
            {
                if (device.Capabilities.UsesSecureCommunicationModel)
                {
                    device.CustomKey = Convert.ToBase64String(credential);
                }
                else
                {
                    device.LegacyPassword = Encoding.UTF8.GetString(credential);
                }
            });
            return Task.CompletedTask;
        }

        public Task ClearCredentialAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            _logger?.Log($"KeyManagement: clear credential of {_serialNumber}");

            SimulatedDevices.Update(_serialNumber, device =>
            {
                device.CustomKey = null;
                device.LegacyPassword = null;
            });
            return Task.CompletedTask;
        }
    }

    /// <summary>Creates key management sessions.</summary>
    public sealed class KeyManagementClientFactory
    {
        private readonly IAmcLogger _logger;
        private readonly IDeviceCommunicationKeyProvider _keyProvider;

        /// <summary>A factory that logs nothing.</summary>
        public KeyManagementClientFactory(IDeviceCommunicationKeyProvider keyProvider)
        {
            _keyProvider = keyProvider ?? throw new ArgumentNullException(nameof(keyProvider));
        }

        /// <summary>A factory that logs each request.</summary>
        public KeyManagementClientFactory(IAmcLogger logger, IDeviceCommunicationKeyProvider keyProvider)
            : this(keyProvider)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>Opens an authenticated session to the device at the endpoint.</summary>
        public async Task<IClientSession<IKeyManagementClient>> CreateClientSessionAsync(EndPoint endpoint, CancellationToken cancellationToken) =>
            new ClientSession<IKeyManagementClient>(new KeyManagementClient(
                await SimulatedDevices.OpenSessionAsync(endpoint, _keyProvider, _logger, "KeyManagement", cancellationToken).ConfigureAwait(false), _logger));
    }
}
