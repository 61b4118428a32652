using System;
using System.Collections.Generic;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.AMCIPConfig.Core.Properties;

namespace Ixdalin.AMCIPConfig.Core.Validators.DeviceValidators
{
    /// <summary>
    /// Validates the device host name 
    /// </summary>
    internal sealed class HostnameDeviceValidator : IDeviceValidator
    {
        /// <summary>
        /// Groups devices by hostname, compared ignoring case as host names are. State lasts until
        /// Reset.
        /// </summary>
        private readonly Dictionary<string, HashSet<Device>> _dict;

        /// <summary>
        /// Constructor
        /// </summary>
        public HostnameDeviceValidator()
        {
            _dict = new Dictionary<string, HashSet<Device>>(StringComparer.InvariantCultureIgnoreCase);
        }

        /// <inheritdoc/>
        public DeviceValidationResult IsValid(ValidationContext context, Device device)
        {

            // invalid context isn't okay
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            // null device isn't valid
            if (device == null)
                throw new ArgumentNullException(nameof(device));

            // A null hostname makes the dictionary lookup throw ArgumentNullException.
            var hostname = device.NetworkSettings.Hostname;

            if (!_dict.ContainsKey(hostname))
            {
                _dict.Add(hostname, new HashSet<Device>());
            }
            _dict[hostname].Add(device);

            // If many equal Hostnames found, mark them as conflicting
            if (_dict[hostname].Count > 1)
            {
                // Returns every device with this name, so earlier devices can be marked as
                // conflicting too.
                return DeviceValidationResult.Error(Resources.ToolTip_Issues_DuplicateName, _dict[hostname]);
            }

            return DeviceValidationResult.OK;
        }

        /// <inheritdoc/>
        public void Reset()
        {
            _dict.Clear();
        }

        /// <inheritdoc/>
        public bool ResetDevice(Device device)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));

            // Removes the device from the first group that holds it. Empty groups stay in the
            // dictionary.
            foreach (var item in _dict.Values)
            {
                if (item.Remove(device))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
