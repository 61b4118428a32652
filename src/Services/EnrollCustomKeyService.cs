/*
 * Sends a new key to, or clears the key on, a networked device through a key-management client
 * session. Each call builds its own client factory, taking the variant that also gets the AMC
 * logger when the AmcLoggingEnabled option is set, opens a session to the device endpoint and
 * makes a single change or clear call, disposing the session at the end. The key bytes sent on
 * change depend on the device: those with the DTLS capability flag get a key from
 * MasterKey.Derive, others the UTF-8 bytes of the plain credential. Errors from the device call
 * are logged and rethrown.
 */
using System;
using System.Text;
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
    /// <summary>
    /// Contract used by the key dialog to push or remove a device key; both calls take a token so
    /// callers can bound how long the device may take.
    /// </summary>
    public interface IEnrollCustomKeyService
    {
        Task EnrollCustomKeyAsync(Device device, Credential credential,
            CancellationToken cancellationToken = default);

        Task ResetCustomKeyAsync(Device device,
            CancellationToken cancellationToken = default);
    }

    internal sealed class EnrollCustomKeyService : IEnrollCustomKeyService
    {
        private readonly ILogger<EnrollCustomKeyService> _logger;
        private readonly IDeviceCommunicationKeyProvider _keyProvider;
        private readonly IOptions<AppOptions> _options;
        private readonly IAmcLogger _amcLogger;

        /// <summary>
        /// All four dependencies are required; a null one fails at construction rather than on
        /// first use.
        /// </summary>
        public EnrollCustomKeyService(ILogger<EnrollCustomKeyService> logger, IDeviceCommunicationKeyProvider keyProvider,
            IOptions<AppOptions> options, IAmcLogger amcLogger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _keyProvider = keyProvider ?? throw new ArgumentNullException(nameof(keyProvider));
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _amcLogger = amcLogger ?? throw new ArgumentNullException(nameof(amcLogger));
        }

        public async Task EnrollCustomKeyAsync(Device device, Credential credential,
            CancellationToken cancellationToken)
        {
            if (device is null) throw new ArgumentNullException(nameof(device));
            if (credential is null) throw new ArgumentNullException(nameof(credential));

            // The options value is read on every call, so the logging choice is made per
            // enrollment rather than once in the constructor.
            var clientFactory = _options.Value.AmcLoggingEnabled
                ? new KeyManagementClientFactory(_amcLogger, _keyProvider)
                : new KeyManagementClientFactory(_keyProvider);

            _logger.LogDebug("Enrolling custom key for device: {0}", device);

            using IClientSession<IKeyManagementClient> session =
                await clientFactory.CreateClientSessionAsync(device.EndPoint, cancellationToken)
                    .ConfigureAwait(continueOnCapturedContext: false);

            // Failures of the credential change are logged and rethrown; failures while creating
            // the session, including timeout cancellation, reach the caller directly.
            try
            {
                // The key is derived inside the try block, so a failure while deriving it is
                // logged the same way as a failure reported by the device.
                await session.Client.ChangeCredentialAsync(DeriveKey(device, credential), cancellationToken)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to enroll credential for device: {0}", device);
                throw;
            }
        }

        /// <summary>
        /// Uses the same factory and session steps as enrollment but sends no key material, only
        /// the clear request.
        /// </summary>
        public async Task ResetCustomKeyAsync(Device device, CancellationToken cancellationToken)
        {
            if (device is null) throw new ArgumentNullException(nameof(device));

            var clientFactory = _options.Value.AmcLoggingEnabled
                ? new KeyManagementClientFactory(_amcLogger, _keyProvider)
                : new KeyManagementClientFactory(_keyProvider);

            _logger.LogDebug("Enrolling custom key for device: {0}", device);

            using IClientSession<IKeyManagementClient> session =
                await clientFactory.CreateClientSessionAsync(device.EndPoint, cancellationToken)
                    .ConfigureAwait(continueOnCapturedContext: false);

            // As with enrollment, failures of the clear call are logged and rethrown; session
            // creation errors reach the caller directly.
            try
            {
                await session.Client.ClearCredentialAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to enroll credential for device: {0}", device);
                throw;
            }
        }
        
        /// <summary>
        /// Chooses the key format from the device's capability flags: a DTLS-capable device gets
        /// derived key bytes, any other device gets the credential text itself.
        /// </summary>
        private static byte[] DeriveKey(Device device, Credential newCredential)
        {
            // Bitwise test, so the DTLS branch is taken whenever that flag is set, whatever other
            // capability flags are also present.
            if ((device.Capabilities & DeviceCapabilities.DTLS) != 0)
            {
                return MasterKey.Derive(newCredential.UserCredential);
            }
            else
            {
                // The credential is turned into a string with FromSecureString and then encoded as
                // UTF-8; for example, a three-letter ASCII key becomes three bytes.
                return Encoding.UTF8.GetBytes(newCredential.UserCredential.FromSecureString());
            }
        }
    }
}
