/*
 * Validates a legacy password entered as a string or SecureString against a device validation
 * context. The text must be 1 to 8 characters, all in the 7-bit ASCII range. When the context
 * marks the credential as not new, it must also equal the legacy password of every device in the
 * context, compared ordinally. A non-device context or an unsupported subject type throws;
 * otherwise the result comes back as a completed task.
 */
using System;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Properties;

namespace Ixdalin.AMCIPConfig.Core.Validators.InputValidators
{
    /// <summary>
    /// Input validator for legacy passwords
    /// </summary>
    internal sealed class LegacyPasswordInputValidator : IInputValidator
    {
        /// <summary>
        /// Matches strings made only of characters 0x00 to 0x7F; the star lets an empty string
        /// match, but empty input is rejected before this check runs.
        /// </summary>
        private readonly Regex _regASCII;

        /// <summary>
        /// Bounds are inclusive: e.g. "abcdefgh" (8 characters) passes and "abcdefghi" (9) fails as
        /// too long.
        /// </summary>
        public const int MinLength = 1;
        public const int MaxLength = 8;

        public LegacyPasswordInputValidator()
        {
            _regASCII = new Regex(@"^[\x00-\x7F]*$");
        }

        #region Implementation of IInputValidator

        /// <inheritdoc/>
        public Task<ValidationResult> IsValidAsync(ValidationContext context, object subject, CancellationToken cancellationToken)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            // The device context supplies IsNewCredential here and, in Match, the device list
            // compared against.
            if (!(context is DeviceValidationContext deviceValidationContext))
            {
                throw new ArgumentException($"A {nameof(DeviceValidationContext)} is mandatory", nameof(context));
            }

            ValidationResult result;
            switch (subject)
            {
                case null:
                    result = ValidationResult.Error(Resources.Validation_ErrorMsg_Legacy_EmptyString);
                    break;

                case string password:
                    result = Match(context, password, deviceValidationContext.IsNewCredential);
                    break;

                case SecureString securePassword:
                    // The SecureString is converted to a plain string so it can take the same
                    // checks as string input.
                    result = Match(context, securePassword.FromSecureString(), deviceValidationContext.IsNewCredential);
                    break;
                default:
                    throw new NotSupportedException("This policy just supports String and SecureStrings!");
            }

            return Task.FromResult(result);
        }

        /// <inheritdoc/>
        public bool Supports(SubjectType subjectType) => subjectType == SubjectType.LegacyKey;
        #endregion

        private ValidationResult Match(ValidationContext context, string password, bool isNewKey)
        {
            // skip this antipattern if there is no device for comparision
            if (!(context is DeviceValidationContext deviceValidationContext))
            {
                return OK;
            }

            if (string.IsNullOrEmpty(password))
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_Legacy_EmptyString);
            }

            // Disallow passwords shorter than 1 character
            if (password.Length < MinLength)
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_Legacy_TooShort);
            }

            // Disallow passwords longer than 8 characters
            if (password.Length > MaxLength)
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_Legacy_TooLong);
            }

            // Try to match specified rules
            if (!_regASCII.IsMatch(password))
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_Only_ASCII_Chars);
            }

            // select this codepath if an existing credential has to be applied to an devie
            if (!isNewKey)
            {
                // check if password match to all devices in list
                if (deviceValidationContext.Devices.Any(x => !string.Equals(x.LegacyPassword.FromSecureString(), password, StringComparison.Ordinal)))
                {
                    // One differing device is enough to fail; e.g. with devices holding "abc" and
                    // "abd", every entered password fails for at least one of them. With an empty
                    // device list Any is false, so the check passes.
                    return ValidationError;
                }
                return OK;
            }
            return OK;
        }

        /// <summary>
        /// OK returns ValidationResult.OK, while ValidationError builds a new not-match error on
        /// each access.
        /// </summary>
        private static ValidationResult OK => ValidationResult.OK;
        private static ValidationResult ValidationError => ValidationResult.Error(Resources.Validation_ErrorMsg_Legacy_NotMatch);
    }
}
