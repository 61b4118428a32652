/*
 * Writes new network settings to a device. It copies the app's settings into the communication
 * library's NetworkSettings, picks an IP or MAC endpoint, and sends the change over a
 * network-configuration session. Sessions are opened with the shared key provider and, when
 * enabled, the AMC logger. Any failure is logged and rethrown wrapped in a plain Exception. After
 * a success, a rescan message naming the device is published.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Common;
using Ixdalin.AMCIPConfig.Core.Configurations;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Messages;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.Net.Amc.Communications;
using Ixdalin.Net.Amc.Communications.NetworkConfiguration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using NetworkSettings = Ixdalin.AMCIPConfig.Core.Models.NetworkSettings;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    internal sealed class DeviceNetworkService : IDeviceNetworkService
    {
        private readonly ILogger<DeviceNetworkService> _logger;
        private readonly IMessenger _messenger;
        private readonly IDeviceCommunicationKeyProvider _keyProvider;
        private readonly IOptions<AppOptions> _options;
        private readonly IAmcLogger _amcLogger;

        public DeviceNetworkService(ILogger<DeviceNetworkService> logger,
            IMessenger messenger,
            IDeviceCommunicationKeyProvider keyProvider,
            IOptions<AppOptions> options,
            IAmcLogger amcLogger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            _keyProvider = keyProvider ?? throw new ArgumentNullException(nameof(keyProvider));
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _amcLogger = amcLogger ?? throw new ArgumentNullException(nameof(amcLogger));
        }

        /// <summary>
        /// Both arguments are checked before any logging or network work, so a null throws
        /// ArgumentNullException directly rather than the wrapped exception.
        /// </summary>
        public async Task UpdateAsync(Device device, NetworkSettings settings, CancellationToken cancellationToken)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            if (settings == null) throw new ArgumentNullException(nameof(settings));

            _logger.LogDebug("Updating network configuration...");

            try
            {
                await ApplyNetworkSettingsAsync(device, settings, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Every failure, including cancellation, is rethrown as a plain Exception with the
                // original as inner exception. Callers that catch OperationCanceledException
                // directly will therefore not see it.
                var msg = $"Failed to update network settings for device: {device}";
                _logger.LogError(ex, msg);
                throw new Exception(msg, ex);
            }

            _logger.LogDebug("Network configuration updated");

            // Published only after the settings were sent without error, so a failed update never
            // triggers a rescan.
            _messenger.Publish(new DevicesRequiresRescanMessage(new[] {device}));
        }

        private async Task ApplyNetworkSettingsAsync(Device device, NetworkSettings networkSettings, CancellationToken cancellationToken)
        {
            var factory = _options.Value.AmcLoggingEnabled
                ? new NetworkConfigurationClientFactory(_amcLogger, _keyProvider)
                : new NetworkConfigurationClientFactory(_keyProvider);

            // The arguments are positional and must follow the order of the library constructor's
            // parameters.
            var settings = new Ixdalin.Net.Amc.Communications.NetworkConfiguration.NetworkSettings(
                networkSettings.Hostname,
                networkSettings.UseDHCP,
                networkSettings.StaticAddress,
                networkSettings.Port,
                networkSettings.UseGateway,
                networkSettings.GatewayAddress,
                networkSettings.SubnetMask);

            EndPoint endpoint;
            if (device.IsDTLS)
            {
                if (IPAddress.Any.Equals(device.EndPoint.Address))
                {
                    throw new InvalidOperationException($"An AMC with IP address '{IPAddress.Any}' cannot be accessed!");
                }

                endpoint = device.EndPoint;
            }
            else
            {
                endpoint = IPAddress.Any.Equals(device.EndPoint.Address) || device.EndPoint.Address.IsReserved()
                    ? new MacEndPoint(device.MacAddress)
                    : device.EndPoint;
            }

            // The session is disposed as soon as the change call returns or throws.
            using (var session = await factory.CreateClientSessionAsync(endpoint, cancellationToken).ConfigureAwait(false))
            {
                await session.Client.ChangeNetworkSettingsAsync(settings, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
