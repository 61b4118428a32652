// Stand-in for the maker's key-handling library (Ixdalin.Security.SmartSec.KeyHandling): derives
// the master key of a custom key and the key of a 32-digit display key with PBKDF2 (SHA-256, the
// fixed salts and iteration count below, 32-byte keys), and rates a password's strength from its
// length and character classes. Only the members the core calls.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Ixdalin.Security.SmartSec.KeyHandling
{
    /// <summary>The outcome of a key derivation: whether it succeeded and the derived key.</summary>
    public sealed class KeyResult
    {
        internal KeyResult(bool result, byte[] key)
        {
            Result = result;
            Key = key;
        }

        public bool Result { get; }

        public byte[] Key { get; }
    }

    /// <summary>Derives the master key that a secure device stores for a custom key.</summary>
    public static class MasterKey
    {
        internal const int Iterations = 10000;
        internal const int KeyLength = 32;
        private static readonly byte[] _salt = Encoding.ASCII.GetBytes("AMC stand-in master key salt");

        /// <summary>
        /// Derives the 32-byte master key of a custom key: PBKDF2-SHA256 of its UTF-8 text.
        /// </summary>
        public static byte[] Derive(SecureString customKey)
        {
            if (customKey == null) throw new ArgumentNullException(nameof(customKey));

            var chars = new char[customKey.Length];
            var ptr = Marshal.SecureStringToGlobalAllocUnicode(customKey);
            try
            {
                Marshal.Copy(ptr, chars, 0, chars.Length);
                return Rfc2898DeriveBytes.Pbkdf2(chars, _salt, Iterations, HashAlgorithmName.SHA256, KeyLength);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
                Array.Clear(chars);
            }
        }
    }

    /// <summary>Derives the provisioning key from the display key a secure device shows.</summary>
    public static class DisplayKey
    {
        private const int _digits = 32;
        private static readonly byte[] _salt = Encoding.ASCII.GetBytes("AMC stand-in display key salt");

        /// <summary>
        /// Derives the key of a display key of exactly 32 digits (PBKDF2-SHA256); any other text
        /// gives a result with <see cref="KeyResult.Result"/> false.
        /// </summary>
        public static KeyResult DeriveKey(string displayKey)
        {
            if (displayKey == null || displayKey.Length != _digits || !displayKey.All(c => c >= '0' && c <= '9'))
            {
                return new KeyResult(false, null);
            }

            var key = Rfc2898DeriveBytes.Pbkdf2(displayKey, _salt, MasterKey.Iterations, HashAlgorithmName.SHA256, MasterKey.KeyLength);
            return new KeyResult(true, key);
        }
    }

    /// <summary>How strong a password is.</summary>
    public enum PasswordStrengthLevel
    {
        /// <summary>Shorter than 8 characters, or fewer than two character classes.</summary>
        Weak,

        /// <summary>Neither weak nor strong.</summary>
        Medium,

        /// <summary>At least 12 characters from at least three character classes.</summary>
        Strong,
    }

    /// <summary>The assessment of a password.</summary>
    public sealed class PasswordAssessment
    {
        internal PasswordAssessment(PasswordStrengthLevel strengthLevel)
        {
            StrengthLevel = strengthLevel;
        }

        public PasswordStrengthLevel StrengthLevel { get; }
    }

    /// <summary>Rates passwords.</summary>
    public static class PasswordAssessor
    {
        /// <summary>
        /// Rates a password by its length and by how many of the classes lower case, upper case,
        /// digit and other character it uses.
        /// </summary>
        public static PasswordAssessment AssessPassword(string password)
        {
            password ??= string.Empty;
            var classes = new Func<char, bool>[] { char.IsLower, char.IsUpper, char.IsDigit, c => !char.IsLetterOrDigit(c) }
                .Count(isOfClass => password.Any(isOfClass));

            var level = password.Length >= 12 && classes >= 3 ? PasswordStrengthLevel.Strong
                : password.Length >= 8 && classes >= 2 ? PasswordStrengthLevel.Medium
                : PasswordStrengthLevel.Weak;
            return new PasswordAssessment(level);
        }
    }
}
