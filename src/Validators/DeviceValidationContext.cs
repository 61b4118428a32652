/*
 * Carries the device list and a new-credential flag to input validators; construction succeeds
 * only when at least one device is given.
 */
using System;
using System.Collections.Generic;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Models;

namespace Ixdalin.AMCIPConfig.Core.Validators
{
    public sealed class DeviceValidationContext : ValidationContext
    {
        public DeviceValidationContext(IEnumerable<Device> devices, bool isNewCredential = false)
        {
            // A null sequence throws ArgumentNullException, and an empty list throws
            // ArgumentException below, so Devices is never empty after construction.
            Devices = devices?.ToSafeList() ?? throw new ArgumentNullException(nameof(devices));
            IsNewCredential = isNewCredential;
            
            if (Devices.Count == 0)
            {
                throw new ArgumentException("No device identifier was specified", nameof(devices));
            }
        }

        public IReadOnlyList<Device> Devices { get; }
        public bool IsNewCredential { get; set; }
    }
}
