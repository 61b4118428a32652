/*
 * Outcome of a device check: an error message plus the devices it concerns, where success means
 * there is no message.
 */
using System.Collections.Generic;
using System.Linq;
using Ixdalin.AMCIPConfig.Core.Models;

namespace Ixdalin.AMCIPConfig.Core.Validators
{
    public sealed class DeviceValidationResult
    {
        private DeviceValidationResult(string errorMsg = null, IEnumerable<Device> devices = null)
        {
            ErrorMessage = errorMsg;
            // The devices are copied into a new list, and null gives an empty list, so Devices is
            // never null.
            Devices = devices?.ToList() ?? new List<Device>();
        }

        public bool Success => ErrorMessage == null;

        public string ErrorMessage { get; }

        public IList<Device> Devices { get; }

        public static DeviceValidationResult OK => new DeviceValidationResult();

        public static DeviceValidationResult Error(string msg, IEnumerable<Device> devices = null)
            => new DeviceValidationResult(msg, devices);
    }
}
