using Ixdalin.AMCIPConfig.Core.Models;

namespace Ixdalin.AMCIPConfig.Core.Validators
{
    /// <summary>
    /// Provides fluent device validator.
    /// </summary>
    public interface IDeviceValidator
    {
        /// <summary>
        /// Validates the device.
        /// </summary>
        /// <param name="context">An instance of <see cref="ValidationContext"/>.</param>
        /// <param name="device">The device.</param>
        DeviceValidationResult IsValid(ValidationContext context, Device device);

        /// <summary>
        /// Resets the device validation result.
        /// </summary>
        void Reset();

        /// <summary>
        /// Resets the specific device validation result.
        /// </summary>
        /// <param name="device">The device.</param>
        bool ResetDevice(Device device);
    }
}
