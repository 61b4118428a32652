/*
 * Converts between plain strings and SecureString through NetworkCredential's password properties.
 */
using System.Net;
using System.Security;

namespace Ixdalin.AMCIPConfig.Core.Extensions
{
    internal static class StringExtensions
    {
        public static SecureString ToSecureString(this string str)
        {
            // Null and empty strings both become null, so an empty string does not survive a round
            // trip.
            return string.IsNullOrEmpty(str) ? null : new NetworkCredential(string.Empty, str).SecurePassword;
        }

        public static string FromSecureString(this SecureString str)
        {
            if(null == str)
            {
                return null;
            }

            return new NetworkCredential(string.Empty, str).Password;
        }
    }
}
