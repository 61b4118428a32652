/*
 * Pushes a new credential to a device, or clears it, over a key-management client session. Each
 * call reads the options to build a KeyManagementClientFactory from the shared key provider,
 * adding the AMC logger when AmcLoggingEnabled is set. It then opens a session to the device
 * endpoint, sends one command and disposes the session. Command failures are logged with the
 * device and rethrown unchanged. The key sent depends on the device: DTLS-capable devices get a
 * key from MasterKey.Derive, others the UTF-8 bytes of the plain credential.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Configurations;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.Net.Amc.Communications;
using Ixdalin.Net.Amc.Communications.KeyManagement;
using Ixdalin.Security.SmartSec.KeyHandling;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    /// <inheritdoc/>
    internal sealed class ChangeCredentialService : IChangeCredentialService
    {
        private readonly ILogger<ChangeCredentialService> _logger;
        private readonly IDeviceCommunicationKeyProvider _keyProvider;
        private readonly IOptions<AppOptions> _options;
        private readonly IAmcLogger _amcLogger;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="keyProvider"></param>
        /// <param name="options"></param>
        /// <param name="amcLogger"></param>
        public ChangeCredentialService(ILogger<ChangeCredentialService> logger, IDeviceCommunicationKeyProvider keyProvider, IOptions<AppOptions> options, IAmcLogger amcLogger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _keyProvider = keyProvider ?? throw new ArgumentNullException(nameof(keyProvider));
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _amcLogger = amcLogger ?? throw new ArgumentNullException(nameof(amcLogger));
        }
        
        #region Implementation of IChangeCredentialService 

        /// <inheritdoc/>
        public async Task ChangeCredentialAsync(Device device, Credential credential, CancellationToken cancellationToken)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            if (credential == null)
                throw new ArgumentNullException(nameof(credential));

            // The option is read on each call, so the choice between a factory that also reports
            // to the AMC logger and one that does not is made per operation; both use the same key
            // provider.
            var clientFactory = _options.Value.AmcLoggingEnabled 
                ? new KeyManagementClientFactory(_amcLogger, _keyProvider) 
                : new KeyManagementClientFactory(_keyProvider);

            _logger.LogDebug("Changing custom key for device: {0}", device);

            // Session creation sits outside the try, so a connection failure propagates without
            // the error log below; the session is disposed when the block ends, whether the
            // command succeeds or throws.
            using (var session = await clientFactory.CreateClientSessionAsync(device.EndPoint, cancellationToken).ConfigureAwait(false))
            {
                try
                {
                    // DeriveKey runs inside the try, so any exception it raises is logged and
                    // rethrown just like a device error.
                    await session.Client.ChangeCredentialAsync(DeriveKey(device, credential), cancellationToken)
                        .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to change credential for device: {0}", device);
                    // A bare throw keeps the original exception and stack trace for the caller.
                    throw;
                }

            }
        }

        /// <inheritdoc/>
        public async Task ClearCredentialAsync(Device device, CancellationToken cancellationToken)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));

            var clientFactory = _options.Value.AmcLoggingEnabled
                ? new KeyManagementClientFactory(_amcLogger, _keyProvider)
                : new KeyManagementClientFactory(_keyProvider);

            _logger.LogDebug("Clearing custom key for device: {0}", device);

            using (var session = await clientFactory.CreateClientSessionAsync(device.EndPoint, cancellationToken).ConfigureAwait(false))
            {
                try
                {
                    await session.Client.ClearCredentialAsync(cancellationToken)
                        .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to clear credential for device: {0}", device);
                    throw;
                }
            }
        }
        
        #endregion

        /// <summary>
        /// Tests the DTLS bit with a mask, so the bit counts even when other capability flags are
        /// set; e.g. DTLS combined with any other flag still takes the derived-key branch.
        /// </summary>
        private static byte[] DeriveKey(Device device, Credential newCredential)
        {
            // IP devices using DTLS need a derived key
            if ((device.Capabilities & DeviceCapabilities.DTLS) != 0)
            {
                return MasterKey.Derive(newCredential.UserCredential);
            }
            // Legacy devices just use the UTF-8 bytes of the entered credential
            return System.Text.Encoding.UTF8.GetBytes(newCredential.UserCredential.FromSecureString());
        }
    }
}
