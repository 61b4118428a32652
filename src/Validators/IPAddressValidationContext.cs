using System;
using System.Net;

namespace Ixdalin.AMCIPConfig.Core.Validators
{
    /// <summary>
    /// Carries the netmask and optional static address used to check an IP entry against its
    /// subnet.
    /// </summary>
    public sealed class IPAddressValidationContext : ValidationContext
    {
        public IPAddressValidationContext(IPAddress netmask, IPAddress staticAddress = null)
        {
            NetMask = netmask ?? throw new ArgumentNullException(nameof(netmask));
            StaticAddress = staticAddress;
        }

        /// <summary>
        /// This takes strings directly from the UI text fields.
        /// Empty strings are treated as null values.
        /// </summary>
        public IPAddressValidationContext(string netmask = null, string staticAddress = null)
        {
            // Empty text yields null; non-empty text that is not an address makes IPAddress.Parse
            // throw FormatException.
            NetMask = string.IsNullOrEmpty(netmask) ? null : IPAddress.Parse(netmask);
            StaticAddress = string.IsNullOrEmpty(staticAddress) ? null : IPAddress.Parse(staticAddress);
        }

        public IPAddress StaticAddress { get; }
        public IPAddress NetMask { get; }
    }
}
