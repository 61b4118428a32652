/*
 * Checks a custom key entered as a string or SecureString by length only, accepting 1 to 8192
 * characters. IsValidAsync requires a context but reads nothing from it. It dispatches on the
 * subject's runtime type and hands strings, or SecureStrings converted with FromSecureString, to
 * ValidateCredential. Any other subject type throws NotSupportedException. Supports limits it to
 * SubjectType.CustomKey.
 */
using System;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Properties;

namespace Ixdalin.AMCIPConfig.Core.Validators.InputValidators
{
    internal sealed class CustomKeyInputValidator : IInputValidator
    {
        public Task<ValidationResult> IsValidAsync(ValidationContext context, object subject, CancellationToken cancellationToken)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // Null gets the empty-string message, but an empty string goes to ValidateCredential
            // and fails the MinLength check: "" has length 0, which is below 1, so it yields the
            // too-short message.
            var result = subject switch
            {
                null => ValidationResult.Error(Resources.Validation_ErrorMsg_CustomKey_EmptyString),
                string str => ValidateCredential(str),
                SecureString credential => ValidateCredential(credential.FromSecureString()),
                _ => throw new NotSupportedException("This policy just supports String and SecureStrings!")
            };

            return !result.Success
                ? Task.FromResult(result)
                : Task.FromResult(ValidationResult.OK);
        }

        public bool Supports(SubjectType subjectType)
        {
            return subjectType == SubjectType.CustomKey;
        }

        private static ValidationResult ValidateCredential(string credential)
        {
            if (credential.Length < MinLength)
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_CustomKey_TooShort);
            }
            
            if (credential.Length > MaxLength)
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_CustomKey_TooLong);
            }

            return ValidationResult.OK;
        }

        public const int MinLength = 1;
        public const int MaxLength = 8192;
    }
}
