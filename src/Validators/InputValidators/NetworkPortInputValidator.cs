/*
 * Validates a TCP port given as an int or a string; the value must parse as an integer from 1 to
 * 65535 inclusive. Integers are turned into text first, so both forms take the same path. Null,
 * empty, non-numeric, too small and too large input each get their own message, and any other
 * subject type throws NotSupportedException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Properties;

namespace Ixdalin.AMCIPConfig.Core.Validators.InputValidators
{
    /// <summary>
    /// Validates an input containing a tcp port number
    /// </summary>
    internal sealed class NetworkPortInputValidator : IInputValidator
    {
        #region Implementation of IInputValidator

        /// <inheritdoc/>
        public Task<ValidationResult> IsValidAsync(ValidationContext context, object subject, CancellationToken cancellationToken)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            
            ValidationResult result;
            switch (subject)
            {
                case null:
                    result = ValidationResult.Error(Resources.Validation_ErrorMsg_Port_EmptyString);
                    break;

                case int num:
                    // Converting to text lets ints share the string checks; e.g. 0 becomes "0",
                    // parses, and fails the minimum check.
                    result = ValidatePort(num.ToString());
                    break;
                
                case string numStr:
                    result = ValidatePort(numStr);
                    break;
                
                default:
                    throw new NotSupportedException("This policy just supports int and string values!");
            }

            return Task.FromResult(result);
        }

        /// <inheritdoc/>
        public bool Supports(SubjectType subjectType) => subjectType == SubjectType.NetworkPort;

        #endregion

        private static ValidationResult ValidatePort(string portString)
        {
            if (portString.Length == 0)
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_Port_EmptyString);
            }

            // int.TryParse accepts surrounding whitespace and a leading sign, so " 80 " passes as
            // 80; digits beyond the int range fail here as not a number rather than as too large.
            if (!int.TryParse(portString, out var intValue))
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_Port_NotANumber);
            }

            if (intValue < 1)
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_Port_MinValue);
            }

            // ushort.MaxValue is 65535, the largest port number; e.g. 65536 is reported as too
            // large.
            if (intValue > ushort.MaxValue)
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_Port_MaxValue);
            }

            return ValidationResult.OK;
        }
    }
}
