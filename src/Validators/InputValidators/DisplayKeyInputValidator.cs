/*
 * Checks a display key given as a string or SecureString for SubjectType.DisplayKey. IsValidAsync
 * requires a non-null context, converts a SecureString with FromSecureString and passes the text
 * to ValidateCredential. ValidateCredential checks the length before asking DisplayKey.DeriveKey
 * whether a key can be derived from the text. Null subjects get the empty-string message, and
 * other subject types throw NotSupportedException.
 */
using System; using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Properties;
using Ixdalin.Security.SmartSec.KeyHandling;

namespace Ixdalin.AMCIPConfig.Core.Validators.InputValidators
{
    internal sealed class DisplayKeyInputValidator : IInputValidator
    {
        private const int _numberOfSeparatorChars = 5;

        public Task<ValidationResult> IsValidAsync(ValidationContext context, object subject, CancellationToken cancellationToken)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var result = subject switch
            {
                null => ValidationResult.Error(Resources.Validation_ErrorMsg_DisplayKey_EmptyString),
                string str => ValidateCredential(str),
                SecureString s => ValidateCredential(s.FromSecureString()),
                _ => throw new NotSupportedException("This policy just supports String and SecureStrings!")
            };

            return !result.Success
                ? Task.FromResult(result)
                : Task.FromResult(ValidationResult.OK);
        }

        public bool Supports(SubjectType subjectType)
        {
            return subjectType == SubjectType.DisplayKey;
        }

        /// <summary>
        /// Checks run cheapest first. Length 0 counts as empty, fewer than 32 characters as
        /// incomplete and more than 32 as too long, so only exactly 32 characters reach DeriveKey.
        /// For example, a 31-character entry returns the incomplete message without any derivation.
        /// </summary>
        private static ValidationResult ValidateCredential(string credential)
        {
            if (credential.Length == 0)
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_DisplayKey_EmptyString);
            }

            if (credential.Length < 32)
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_DisplayKey_Incomplete);
            }

            if (credential.Length > 32)
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_DisplayKey_TooLong);
            }

            var derivationResult = DisplayKey.DeriveKey(credential);
            // Any entry whose derivation result reports false is rejected with the generic display
            // key error.
            if (!derivationResult.Result)
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_DisplayKey_Error);
            }

            return ValidationResult.OK;
        }
    }
}
