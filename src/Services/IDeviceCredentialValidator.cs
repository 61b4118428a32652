using Ixdalin.AMCIPConfig.Core.Models;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    /// <summary>
    /// Validates device credential.
    /// </summary>
    public interface IDeviceCredentialValidator
    {
        /// <summary>
        /// Validates the device credential.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="credential">The credential.</param>
        /// <returns><see langword="true"/> if valid; otherwise, <see langword="false"/>.</returns>
        bool Validate(Device device, Credential credential);
    }
}
