/*
 * Uploads a firmware image from a stream to one device over a firmware-management session. The
 * session is built with the shared key provider and, when enabled, the AMC logger. Progress goes
 * to a notifier created for the device by the injected factory. Any failure, including
 * cancellation, is logged and reported through that notifier instead of thrown, so UpgradeAsync
 * completes normally after a failed upgrade.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Configurations;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.Net.Amc.Communications;
using Ixdalin.Net.Amc.Communications.FirmwareManagement;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Firmware = Ixdalin.Net.Amc.Communications.FirmwareManagement.Firmware;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    internal class DeviceUpgradeFirmwareService : IDeviceUpgradeFirmwareService
    {
        private readonly ILogger<DeviceUpgradeFirmwareService> _logger;
        /// <summary>
        /// Called once per upgrade, giving each call its own notifier for that device.
        /// </summary>
        private readonly Func<Device, IProgressNotifier> _notifierFactory;
        private readonly IDeviceCommunicationKeyProvider _keyProvider;
        private readonly IOptions<AppOptions> _options;
        private readonly IAmcLogger _amcLogger;

        public DeviceUpgradeFirmwareService(ILogger<DeviceUpgradeFirmwareService> logger, 
            IDeviceCommunicationKeyProvider keyProvider,
            Func<Device, IProgressNotifier> notifierFactory,
            IOptions<AppOptions> options,
            IAmcLogger amcLogger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _notifierFactory = notifierFactory ?? throw new ArgumentNullException(nameof(notifierFactory));
            _keyProvider = keyProvider ?? throw new ArgumentNullException(nameof(keyProvider));
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _amcLogger = amcLogger ?? throw new ArgumentNullException(nameof(amcLogger));
        }

        public async Task UpgradeAsync(Device device, Stream firmware, CancellationToken cancellationToken)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            if (firmware == null) throw new ArgumentNullException(nameof(firmware));

            // Created before the try block so the catch block can report a failure to the same
            // notifier.
            var progressNotifier = _notifierFactory(device);
            try
            {
                var factory = _options.Value.AmcLoggingEnabled
                    ? new FirmwareClientFactory(_amcLogger, _keyProvider)
                    : new FirmwareClientFactory(_keyProvider);
                _logger.LogDebug("Starting firmware upgrade for device: {0}", device);

                // The device's IP endpoint is used as it is, with no MAC fallback.
                using (var session = await factory.CreateClientSessionAsync(device.EndPoint, cancellationToken).ConfigureAwait(false))
                {
                    // The package wraps the caller's stream; this method does not dispose the
                    // stream, so the caller keeps ownership of it.
                    var firmwarePackage = new Firmware(firmware);
                    await session.Client.DownloadFirmwareAsync(firmwarePackage, progressNotifier, cancellationToken).ConfigureAwait(false);
                }

                _logger.LogDebug("Firmware upgrade completed for device: {0}", device);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to upgrade firmware for device: {0}", device);
                // A failed upgrade is reported through the notifier rather than thrown to the
                // caller.
                progressNotifier.ReportFailed(ex);
            }
        }
    }
}
