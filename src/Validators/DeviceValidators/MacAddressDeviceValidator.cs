/*
 * Flags devices that share a MAC address by grouping each validated device under its address. Once
 * a group holds more than one device, an error carrying the whole group is returned. Groups grow
 * across calls until Reset clears them all, and ResetDevice removes one device. Because the groups
 * are hash sets, validating the same device twice counts it once.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.AMCIPConfig.Core.Properties;

namespace Ixdalin.AMCIPConfig.Core.Validators.DeviceValidators
{
    /// <summary>
    /// Validates the device mac address 
    /// </summary>
    internal sealed class MacAddressDeviceValidator : IDeviceValidator
    {
        /// <summary>
        /// Maps each MAC address to the devices seen with it; PhysicalAddress keys compare by their
        /// address bytes.
        /// </summary>
        private readonly Dictionary<PhysicalAddress, HashSet<Device>> _dict;

        /// <summary>
        /// Constructor
        /// </summary>
        public MacAddressDeviceValidator()
        {
            _dict = new Dictionary<PhysicalAddress, HashSet<Device>>();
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

            var macAddress = device.MacAddress;

            if (!_dict.ContainsKey(macAddress))
            {
                _dict.Add(macAddress, new HashSet<Device>());
            }

            _dict[macAddress].Add(device);

            // If many equal MAC addresses found, mark them as conflicting
            if (_dict[macAddress].Count > 1)
            {
                // The whole group is passed along, so the device validated first is reported as
                // conflicting too, not just the newcomer.
                return DeviceValidationResult.Error(Resources.ToolTip_Issues_DuplicateMAC, _dict[macAddress]);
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

            foreach (var item in _dict.Values)
            {
                // Stops at the first group that held the device and returns true; false means no
                // group held it. An emptied group stays in the dictionary with a count of zero.
                if (item.Remove(device))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
