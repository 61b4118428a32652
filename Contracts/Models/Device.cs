using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Security;

namespace Ixdalin.AMCIPConfig.Contracts.Models
{
    /// <summary>
    /// A device, as given to plugins.
    /// </summary>
    public sealed class Device
    {
        public Device(PhysicalAddress macAddress, string serialNo, IPEndPoint endPoint, NetworkSettings networkSettings,
            DeviceCapabilities capabilities, SecureString legacyPassword, bool requiresCustomKey)
        {
            MacAddress = macAddress ?? throw new ArgumentNullException(nameof(macAddress));
            SerialNo = serialNo ?? throw new ArgumentNullException(nameof(serialNo));
            EndPoint = endPoint ?? throw new ArgumentNullException(nameof(endPoint));
            NetworkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));
            Capabilities = capabilities;
            LegacyPassword = legacyPassword;
            RequiresCustomKey = requiresCustomKey;
        }

        public PhysicalAddress MacAddress { get; }

        public string SerialNo { get; }

        public IPEndPoint EndPoint { get; }

        public NetworkSettings NetworkSettings { get; }

        public DeviceCapabilities Capabilities { get; }

        /// <summary>Gets the password of a legacy device, or null.</summary>
        public SecureString LegacyPassword { get; }

        public bool RequiresCustomKey { get; }
    }
}
