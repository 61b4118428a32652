using System;
using System.Collections.Generic;
using System.Net;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.AMCIPConfig.Core.Properties;

namespace Ixdalin.AMCIPConfig.Core.Validators.DeviceValidators
{
    /// <summary>
    /// Validates the current ip address 
    /// </summary>
    internal sealed class CurrentAddressDeviceValidator : IDeviceValidator
    {
        /// <summary>
        /// Groups devices by current address across calls. State builds up until Reset, so each
        /// device is judged against all devices seen before it.
        /// </summary>
        private readonly Dictionary<IPAddress, HashSet<Device>> _dict;
        private readonly IPAddress _default;

        /// <summary>
        /// Constructor
        /// </summary>
        public CurrentAddressDeviceValidator()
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
            var address = device.EndPoint.Address;

            // A device with no address gets a not-reachable error and is not recorded, so
            // unaddressed devices never conflict with each other.
            if (Equals(address, _default))
            {
                return DeviceValidationResult.Error(Resources.ToolTip_Issues_NotReachable);
            }

            // Add it to dictionary
            if (!_dict.ContainsKey(address))
            {
                _dict.Add(address, new HashSet<Device>());
            }

            // this may happen when current address is used twice (e.g. single discovery - second run: first device sends the same message)
            _dict[address].Add(device);

            // If many equal IPs found, mark them as conflicting
            if (_dict[device.EndPoint.Address].Count > 1)
            {
                // The error carries the whole group, so every device sharing the address can be
                // flagged, not just the latest.
                return DeviceValidationResult.Error(Resources.ToolTip_Issues_DuplicateIP, _dict[address]);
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

            // A device lives in at most one set, so the first removal ends the search.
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
