/*
 * Supplies session key material for a device endpoint. It looks up the device in the device
 * repository, then the device's stored credential by device Id. A CustomKey credential yields a
 * derived master key. A DisplayKey credential yields a derived provisioning key. A non-IP
 * endpoint, an unknown device or a missing credential gives null keys rather than an error.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Repositories;
using Ixdalin.Net.Amc.Communications;
using Ixdalin.Security.SmartSec.KeyHandling;
using Microsoft.Extensions.Logging;
using AmcModels = Ixdalin.AMCIPConfig.Core.Models;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    internal class DeviceKeyProvider : IDeviceCommunicationKeyProvider
    {
        private readonly ILogger<DeviceKeyProvider> _logger;
        private readonly ICredentialRepository _credentialRepository;
        private readonly IDeviceRepository _deviceRepository;

        public DeviceKeyProvider(ILogger<DeviceKeyProvider> logger, 
            ICredentialRepository credentialRepository,
            IDeviceRepository deviceRepository)
        {
            _credentialRepository = credentialRepository ?? throw new ArgumentNullException(nameof(credentialRepository));
            _deviceRepository = deviceRepository ?? throw new ArgumentNullException(nameof(deviceRepository));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Returns a derived key only when the credential is of type CustomKey and has a user
        /// credential. The initial vector is always null, and every other case returns (null,
        /// null).
        /// </summary>
        public async Task<(byte[] customKey, byte[] customInitialVector)> GetCustomKeyAsync(EndPoint endpoint, CancellationToken cancellationToken)
        {
            if (endpoint == null) throw new ArgumentNullException(nameof(endpoint));

            var credential = await GetCredentialAsync(endpoint).ConfigureAwait(false);
            if (credential?.UserCredential is { } &&
                credential.CredentialType == AmcModels.CredentialType.CustomKey)
            {
                return (MasterKey.Derive(credential.UserCredential), null);
            }
            return (null, null);
        }

        public async Task<(byte[] provisionKey, bool useDisplayKey)> GetProvisionKeyAsync(EndPoint endPoint, CancellationToken cancellationToken)
        {
            if (endPoint == null) throw new ArgumentNullException(nameof(endPoint));

            var credential = await GetCredentialAsync(endPoint).ConfigureAwait(false);
            // With no credential or no type the result is (null, true). Any type other than
            // DisplayKey also gives (null, true). Only DisplayKey gives the derived key together
            // with false.
            if (credential?.CredentialType is AmcModels.CredentialType credentialType)
            {
                if (AmcModels.CredentialType.DisplayKey != credentialType)
                {
                    return (null, true);
                }

                // The secure string is turned back into plain text for the derivation; a failed
                // derivation throws instead of returning a null key.
                var result = DisplayKey.DeriveKey(credential.UserCredential.FromSecureString());
                if (!result.Result)
                {
                    throw new InvalidOperationException("Display key derivation failed.");
                }

                return (result.Key, false);
            }

            return (null, true);
        }

        private async Task<AmcModels.Credential> GetCredentialAsync(EndPoint endpoint)
        {
            // Endpoints that are not IP endpoints, such as MacEndPoint, cannot be looked up in the
            // repository and get no credential.
            if (!(endpoint is IPEndPoint ipEndpoint))
            {
                return null;
            }

            var device = await _deviceRepository.QueryAsync(ipEndpoint).ConfigureAwait(false);
            if (device == null)
            {
                // A device missing from the repository is logged as an error, while a device
                // without a credential is logged only at debug level.
                _logger.LogError("Failed to retrieve device ({0}) from repository", endpoint);
                return null;
            }

            var credential = await _credentialRepository.GetCredentialAsync(device.Id).ConfigureAwait(false);
            if (credential == null)
            {
                _logger.LogDebug("Failed to retrieve credentials for device ({0})", device);
            }

            return credential;
        }
    }
}
