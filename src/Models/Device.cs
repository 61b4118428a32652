/*
 * Describes a discovered device: serial number, MAC address, endpoint, network settings and
 * capability flags, plus a mutable legacy password and custom-key flag. Identity is the serial
 * number, exposed as Id, and both Equals and GetHashCode use it. Two instances with the same
 * serial but different addresses therefore count as the same device. A device with the DTLS
 * capability never holds a legacy password: the constructor drops one and UpdateLegacyPassword
 * refuses to set one.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Security;

namespace Ixdalin.AMCIPConfig.Core.Models
{
    /// <summary>DTO for amc dac device</summary>
    public sealed class Device
    {
        public Device(PhysicalAddress macAddress, string serialNo, IPEndPoint endpoint, NetworkSettings networkSettings, DeviceCapabilities capabilities = DeviceCapabilities.None, SecureString legacyPassword = null, bool requiresCustomKey = false)
        {
            if (string.IsNullOrEmpty(serialNo))
                throw new ArgumentNullException(nameof(serialNo));
            NetworkSettings = networkSettings ?? throw new ArgumentNullException(nameof(networkSettings));

            MacAddress = macAddress ?? throw new ArgumentNullException(nameof(macAddress));
            SerialNo = serialNo;
            Capabilities = capabilities;
            EndPoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));

            LegacyPassword = legacyPassword;
            RequiresCustomKey = requiresCustomKey;

            // This keeps the rule that DTLS devices carry no legacy password; a password passed
            // together with the DTLS flag is silently discarded.
            if (IsDTLS && LegacyPassword != null)
                LegacyPassword = null;
        }

        public bool IsDTLS => Capabilities.HasFlag(DeviceCapabilities.DTLS);

        [JsonIgnore]
        public string Id => SerialNo;

        /// <summary>
        /// True for every DTLS device, and for a non-DTLS device only while it holds a legacy
        /// password.
        /// </summary>
        [JsonIgnore]
        public bool CredentialRequired => IsDTLS || LegacyPassword != null;

        public string SerialNo { get; }

        public PhysicalAddress MacAddress { get; }

        public NetworkSettings NetworkSettings { get; }

        public IPEndPoint EndPoint { get; }

        public DeviceCapabilities Capabilities { get; }

        public SecureString LegacyPassword { get; private set; }

        public bool RequiresCustomKey { get; private set; }

        public override int GetHashCode() => HashCode.Combine(Id);

        public override string ToString() => $"AMC (Hostname: {NetworkSettings.Hostname}; SerialNo: {SerialNo}; MAC: {MacAddress}; Endpoint: {EndPoint.Address}:{EndPoint.Port})";

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            if (ReferenceEquals(this, obj))
                return true;

            return obj is Device device && Equals(Id, device.Id);
        }

        public void UpdateLegacyPassword(SecureString password)
        {
            // Throws for DTLS devices, so the DTLS no-password rule still holds after
            // construction.
            if (IsDTLS) throw new NotSupportedException();

            LegacyPassword = password;
        }

        /// <summary>
        /// Clears both the legacy password and the custom-key flag, so CredentialRequired becomes
        /// false for a non-DTLS device.
        /// </summary>
        public void ResetKey()
        {
            RequiresCustomKey = false;
            LegacyPassword = null;
        }

        public void EnforceRequiresCustomKey()
        {
            RequiresCustomKey = true;
        }
    }
}
