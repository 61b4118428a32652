using System;
using System.Collections.Generic;
using System.Net;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.AMCIPConfig.Core.Properties;

namespace Ixdalin.AMCIPConfig.Core.Validators.DeviceValidators
{
    /// <summary>
    /// Validates the device static ip address 
    /// </summary>
    internal sealed class StaticAddressDeviceValidator : IDeviceValidator
    {
        /// <summary>
        /// Groups devices by configured static address. Duplicates are judged across all calls
        /// until Reset.
        /// </summary>
        private readonly Dictionary<IPAddress, HashSet<Device>> _dict;
        private readonly IPAddress _default;

        /// <summary>
        /// Constructor
        /// </summary>
        public StaticAddressDeviceValidator()
        {
            _dict = new Dictionary<IPAddress, HashSet<Device>>();
            _default = IPAddress.Any;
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

            // Check if the field is filled with actual content
            var address = device.NetworkSettings.StaticAddress;

            // Add it to dictionary
            if (!Equals(address, _default))
            {
                if (!_dict.ContainsKey(address))
                {
                    _dict.Add(address, new HashSet<Device>());
                }
                _dict[address].Add(device);

                // If many equal IPs found, mark them as conflicting
                if (_dict[address].Count > 1)
                {
                    // Returns the full group so every device configured with this address is
                    // flagged.
                    return DeviceValidationResult.Error(Resources.ToolTip_Issues_DuplicateStaticIP, _dict[address]);
                }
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

            // A device is in at most one group, so the search ends at the first removal.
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
