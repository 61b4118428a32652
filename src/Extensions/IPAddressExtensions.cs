/*
 * Provides IPv4 helpers for sorting and classifying addresses, checking masks and comparing
 * subnets. Compare orders addresses byte by byte and underlies the range and subnet checks. Mask
 * splits an address into its network or host part, and the bit helpers test that a mask is one
 * leading run of ones.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Ixdalin.AMCIPConfig.Core.Extensions
{
    internal static class IPAddressExtensions
    {
        public static string ToSortableString(this IPAddress address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (address.AddressFamily == AddressFamily.InterNetwork)
            {
                var bytes = address.GetAddressBytes();
                return $"{bytes[0]:D3}.{bytes[1]:D3}.{bytes[2]:D3}.{bytes[3]:D3}"; // we assume that IPv4 is using just 4 bytes
            }

            return address.ToString();
        }

        public static bool IsReserved(this IPAddress address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (Compare(address, IPAddress.Parse("0.0.0.0"))   >= 0 && Compare(address, IPAddress.Parse("0.255.255.255"))       <= 0) return true;
            if (Compare(address, IPAddress.Parse("127.0.0.0")) >= 0 && Compare(address, IPAddress.Parse("127.255.255.255"))     <= 0)     return true;
            if (Compare(address, IPAddress.Parse("169.254.0.0")) >= 0 && Compare(address, IPAddress.Parse("169.254.255.255"))   <= 0)          return true;
            if (Compare(address, IPAddress.Parse("224.0.0.0")) >= 0 && Compare(address, IPAddress.Parse("239.255.255.255"))     <= 0)        return true;
            if (Compare(address, IPAddress.Parse("240.0.0.0")) >= 0 && Compare(address, IPAddress.Parse("255.255.255.254"))     <= 0)        return true;
            if (Compare(address, IPAddress.Parse("255.255.255.255")) == 0) return true;

            return false;
        }

        public static int Compare(this IPAddress left, IPAddress right)
        {
            if (left == null)
            {
                throw new ArgumentNullException(nameof(left));
            }

            if (right == null)
            {
                throw new ArgumentNullException(nameof(right));
            }

            var leftBytes  = left.GetAddressBytes();
            var rightBytes = right.GetAddressBytes();

            if (leftBytes.Length != rightBytes.Length)
            {
                throw new ArgumentException("Address length mismatch.");
            }

            for (int i = 0; i < leftBytes.Length; i++)
            {
                if (leftBytes[i] < rightBytes[i])
                {
                    return -1;
                }

                if (leftBytes[i] > rightBytes[i])
                {
                    return 1;
                }
            }

            return 0;
        }

        public static bool IsSubnetReserved(this IPAddress address, IPAddress mask)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (mask == null)
            {
                throw new ArgumentNullException(nameof(mask));
            }

            if(Compare(address, IPAddress.Broadcast) == 0) // avoid calculation below for this special case
            {
                return true;
            }

            var hostNumber = Mask(address, mask, inverse:true);
            var subnetBroadcast = Mask(IPAddress.Broadcast, mask, inverse: true);

            if(Compare(hostNumber, IPAddress.Any) == 0)
            {
                return true;
            }

            return Compare(hostNumber, subnetBroadcast) == 0; // host number is all-bits-one -> reserved
        }

        /// <summary>
        /// A valid mask is one contiguous block of ones; the (bits &amp; 1) term in BitBlockCount
        /// counts a block ending at bit 0.
        /// </summary>
        public static bool IsValidCidrMask(this IPAddress mask) // e.g. subnet with CIDR /24 == 255.255.255.0
        {
            if (mask == null)
            {
                throw new ArgumentNullException(nameof(mask));
            }

            if (mask.GetAddressBytes().Length != 4)
            {
                throw new ArgumentException("Bad IPv4 mask", nameof(mask));
            }

            var maskValue = LongFromIpv4(mask);

            // The one block of ones must start at the highest bit.
            if(BitBlockCount(maskValue) != 1 || (maskValue & 0x80000000) == 0)
            {
                return false;
            }

            return (maskValue & 3) == 0; // if we use the lowest two bits (exempting the combo .0.0), it is no subnet anymore but an individual address
        }

        public static bool InSameSubnet(this IPAddress a, IPAddress b, IPAddress mask)
        {
            if (a == null)
            {
                throw new ArgumentNullException(nameof(a));
            }

            if (b == null)
            {
                throw new ArgumentNullException(nameof(b));
            }

            if (mask == null)
            {
                throw new ArgumentNullException(nameof(mask));
            }

            var aSubnet = Mask(a, mask, inverse:false);
            var bSubnet = Mask(b, mask, inverse:false);

            return Compare(aSubnet, bSubnet) == 0;
        }

        #region helpers

        /// <summary>
        /// ANDs each byte with the mask, or with its complement when inverse is set, giving the
        /// network or host part. Only 4-byte input survives the final conversion.
        /// </summary>
        private static IPAddress Mask(IPAddress address, IPAddress mask, bool inverse)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (mask == null)
            {
                throw new ArgumentNullException(nameof(mask));
            }

            var addressBytes = address.GetAddressBytes();
            var maskBytes = mask.GetAddressBytes();

            if (addressBytes.Length != maskBytes.Length)
            {
                throw new ArgumentException("Incompatible address values.");
            }

            if (!inverse)
            {
                for (int i = 0; i < maskBytes.Length; i++)
                {
                    addressBytes[i] &= maskBytes[i];
                }
            }
            else
            {
                for (int i = 0; i < maskBytes.Length; i++)
                {
                    addressBytes[i] &= (byte)(~maskBytes[i]);
                }
            }

            return Ipv4FromBytes(addressBytes);
        }

        private static IPAddress Ipv4FromBytes(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }

            if (bytes.Length != 4)
            {
                throw new ArgumentException("Bad IPv4 address.", nameof(bytes));
            }

            // IPAddress(long) takes the first octet from the lowest byte: {192,168,1,0} becomes
            // 0x0001A8C0, which is 192.168.1.0.
            return new IPAddress(0xFFFFFFFF & ((((uint)bytes[3]) << 24) | (((uint)bytes[2]) << 16) | (((uint)bytes[1]) << 8) | (uint)bytes[0]));
        }

        private static long LongFromIpv4(IPAddress address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            var bytes = address.GetAddressBytes();
            if (bytes.Length != 4)
            {
                throw new ArgumentException("Bad IPv4 address.", nameof(address));
            }

            // This layout puts the first octet in the top bits for the bit tests. The uint cast
            // keeps a 255.x.x.x address positive when widened to long.
            return (uint)((bytes[0] << 24) | ((bytes[1] << 16) | ((bytes[2] << 8) | (bytes[3]))));
        }

        private static long BitBlockCount(long value)
        {
            uint bits = (uint)value;
            // The shift binds tighter than ^, so each set bit marks an edge between differing
            // neighbours. Every block has two edges, except that a block reaching bit 0 lacks its
            // lower edge, which (bits & 1) restores. For 0xFFFFFF00 the edges are at bits 31 and
            // 7, so the count is 2 / 2 + 0 = 1.
            return NumberOfBitsSet(bits ^ bits >> 1) / 2 + (bits & 1);
        }

        /// <summary>
        /// Counts set bits by summing neighbouring fields in parallel, doubling the field width
        /// each step from 1 to 16 bits; 0xFFFFFF00 yields 24.
        /// </summary>
        private static uint NumberOfBitsSet(uint x)
        {
            x = ((0xAAAAAAAA & x) >> 1) + (0x55555555 & x);  // Add pairs of bits
            x = ((0xCCCCCCCC & x) >> 2) + (0x33333333 & x);  // Add quads
            x = ((0xF0F0F0F0 & x) >> 4) + (0x0F0F0F0F & x);  // Add octets
            x = ((0xFF00FF00 & x) >> 8) + (0x00FF00FF & x);
            x = ((0xFFFF0000 & x) >> 16) + (0x0000FFFF & x);

            return x;
        }

        #endregion helpers
    }
}
