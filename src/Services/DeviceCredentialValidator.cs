using System;
using Ixdalin.AMCIPConfig.Core.Models;
using Microsoft.Extensions.Logging;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    /// <inheritdoc/>
    public class DeviceCredentialValidator : IDeviceCredentialValidator
    {
        private readonly ILogger<DeviceCredentialValidator> _logger;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logger"></param>
        public DeviceCredentialValidator(ILogger<DeviceCredentialValidator> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        #region Implementation of IDeviceCredentialValidator

        /// <inheritdoc/>
        public bool Validate(Device device, Credential credential)
        {
            // No credential means nothing needs checking, so the device is accepted.
            if (credential == null)
            {
                return true;
            }

            // Check if new credential is applicable to access the device
            if (!device.IsDTLS)
            {
                // Devices which use legacy encryption should get a password or no cred, but nothing else
                if (device.RequiresCustomKey && credential.CredentialType != CredentialType.LegacyKey)
                {
                    _logger.LogWarning("Removing wrong key assigned to password protected legacy device with id: {0}", device.Id);
                    return false;
                }

                // This runs only when a non-null credential exists, so an unprotected legacy
                // device is rejected for any credential type.
                if (!device.RequiresCustomKey)

                {
                    _logger.LogWarning("Removing wrong key assigned to not password protected legacy device with id: {0}", device.Id);
                    return false;
                }
            }
            else
            {
                // using DTLS key
                // Check if a legacy password is given - this is for authentication of the cust key change 
                if (device.RequiresCustomKey && credential.CredentialType != CredentialType.CustomKey)
                {
                    _logger.LogWarning("Removing wrong key assigned to SmartSec device with id: {0} (customer key required)", device.Id);
                    return false;
                }
                else if (!device.RequiresCustomKey && credential.CredentialType != CredentialType.FixedKey && credential.CredentialType != CredentialType.DisplayKey)
                {
                    _logger.LogWarning("Removing wrong key assigned to SmartSec device  with id: {0} (not customer key required)", device.Id);
                    return false;
                }

            }
            return true;
        }

        #endregion
    }
}
