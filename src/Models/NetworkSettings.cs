/*
 * Immutable network configuration of a device: hostname, port, DHCP or static address, and an
 * optional gateway with subnet mask. The constructor enforces the hostname and port limits in
 * code. Equality compares only the values that take effect: the static address only when DHCP is
 * off, the mask and gateway only when the gateway is on, and the hostname ignoring case.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Net;
using Ixdalin.AMCIPConfig.Core.Validators.InputValidators;

namespace Ixdalin.AMCIPConfig.Core.Models
{
    public sealed class NetworkSettings : IEquatable<NetworkSettings>
    {
        public NetworkSettings(
            [MaxLength(HostnameInputValidator.MaxLength)] string hostname,
            [Range(1, IPEndPoint.MaxPort)] int port,
            bool useDHCP = true, IPAddress staticAddress = null,
            bool useGateway = false, IPAddress subnetMask = null, IPAddress gatewayAddress = null
            )
        {
            // The MaxLength and Range attributes above are metadata only and are not enforced on
            // their own, so these checks are what reject bad input; the port must lie in 1..65535.
            if (string.IsNullOrEmpty(hostname))
                throw new ArgumentNullException(nameof(hostname));
            if (port < 1 || port > IPEndPoint.MaxPort)
                throw new ArgumentOutOfRangeException(nameof(port));
            if (hostname.Length > HostnameInputValidator.MaxLength)
                throw new ArgumentException("Name exceeds max. length of 14 chars", nameof(hostname));

            Hostname = hostname;

            UseDHCP = useDHCP;
            StaticAddress = staticAddress;
            Port = port;
            UseGateway = useGateway;
            SubnetMask = subnetMask;
            GatewayAddress = gatewayAddress;
        }

        public string Hostname { get; }

        public bool UseDHCP { get; }

        public IPAddress StaticAddress { get; }

        public int Port { get; }

        public bool UseGateway { get; }

        public IPAddress SubnetMask { get; }

        public IPAddress GatewayAddress { get; }

        /// <summary>
        /// Hashes the hostname ignoring case, as Equals compares it, so equal instances hash alike.
        /// </summary>
        public override int GetHashCode() => Hostname == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(Hostname);

        public override string ToString() => Hostname;

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            if (ReferenceEquals(this, obj))
                return true;

            // A non-NetworkSettings object becomes null through the as cast, and the typed Equals
            // answers null with false.
            return Equals(obj as NetworkSettings);
        }

        public bool Equals(NetworkSettings other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Hostname case insensitive
            if (!string.Equals(Hostname, other.Hostname, StringComparison.InvariantCultureIgnoreCase))
                return false;

            if (!Equals(UseDHCP, other.UseDHCP))
                return false;

            // Example: two settings with DHCP on but different stored static addresses are still
            // equal, because the address is ignored under DHCP.
            if (!UseDHCP && !Equals(StaticAddress, other.StaticAddress))
                return false;

            if (!Equals(Port, other.Port))
                return false;

            if (!Equals(UseGateway, other.UseGateway))
                return false;

            // The mask and gateway count only when the gateway is on; when it is off, different
            // values here do not break equality.
            if (UseGateway)
            {
                if (!Equals(SubnetMask, other.SubnetMask))
                    return false;
                if (!Equals(GatewayAddress, other.GatewayAddress))
                    return false;
            }

            return true;
        }
    }
}
