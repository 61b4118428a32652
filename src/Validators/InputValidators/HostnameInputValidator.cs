using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Properties;

namespace Ixdalin.AMCIPConfig.Core.Validators.InputValidators
{
    /// <summary>
    /// Checks host names of up to 14 characters made of ASCII letters, digits and hyphens.
    /// </summary>
    internal sealed class HostnameInputValidator : IInputValidator
    {
        //Allow alphanumeric and hyphens.
        private static readonly Regex _nameRegexChars = new Regex("^([A-Z]|[a-z]|[0-9]|-)*$");

        // must be a letter or a digit at start of string
        // then 1 to 12 letters, digits or hyphens in the middle of string
        // then a letter or a digit at the end
        private static readonly Regex _nameRegexFormat =
            new Regex("^([A-Z]|[a-z]|[0-9])(([A-Z]|[a-z]|[0-9]|-){1,12}([A-Z]|[a-z]|[0-9])|([A-Z]|[a-z]|[0-9])?)$");

        // must be a digit at start of string
        // then 1 to 12 letters, digits or hyphens in the middle of string
        // then a letter or a digit at the end
        private static readonly Regex _nameRegexNumeric =
            new Regex("^([0-9])(([A-Z]|[a-z]|[0-9]|-){1,12}([A-Z]|[a-z]|[0-9])|([A-Z]|[a-z]|[0-9])?)$");

        public const int MaxLength = 14;

        public Task<ValidationResult> IsValidAsync(ValidationContext context, object subject, CancellationToken cancellationToken)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var result = subject switch
            {
                null => ValidationResult.Error(Resources.Validation_ErrorMsg_Hostname_EmptyString),
                string name => Match(name),
                _ => throw new NotSupportedException("This validator supports strings only!")
            };

            return Task.FromResult(result);
        }

        public bool Supports(SubjectType subjectType)
        {
            return subjectType == SubjectType.HostName;
        }

        private static ValidationResult Match(string hostname)
        {
            if (string.IsNullOrEmpty(hostname))
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_Hostname_EmptyString);
            }

            //if string length > specified max length
            if (hostname.Length > MaxLength)
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_Hostname_TooLong);
            }

            // The checks run from the most general to the most specific, so the user sees the most
            // basic error first, such as bad characters before bad ends.
            if (!_nameRegexChars.IsMatch(hostname))
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_Hostname_Chars);
            }

            if (!_nameRegexFormat.IsMatch(hostname))
            {
                return ValidationResult.Error(string.Format(Resources.Validation_Error_Hostname_StartEnd, hostname));
            }

            if (_nameRegexNumeric.IsMatch(hostname))
            {
                return ValidationResult.Error(Resources.Validation_Error_Hostname_NameFormat);
            }

            return ValidationResult.OK;
        }
    }
}
