/*
 * Checks a network-mask input given as a string. Null or empty text is reported as empty, text
 * that does not parse as an IP address as bad, and a parsed address that fails the CIDR-mask check
 * as suspicious. Other subject types throw NotSupportedException. The work is synchronous, and the
 * result is returned as a completed task.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Properties;

namespace Ixdalin.AMCIPConfig.Core.Validators.InputValidators
{
    /// <summary>
    /// Input validator for ip masks
    /// </summary>
    internal sealed class IPMaskInputValidator : IInputValidator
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
                    result = ValidationResult.Error(Resources.Validation_ErrorMsg_Mask_EmptyString);
                    break;

                case string mask:
                    result = ValidateMask(mask);
                    break;
                default:
                    throw new NotSupportedException("This policy just supports int and string values!");
            }

            return Task.FromResult(result);
        }

        /// <inheritdoc/>
        public bool Supports(SubjectType subjectType) => subjectType == SubjectType.IPNetworkMask;

        #endregion

        private static ValidationResult ValidateMask(string mask)
        {
            if (mask.Length == 0)
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_Mask_EmptyString);
            }

            // IPAddress.TryParse also accepts IPv6 text and shortened IPv4 forms such as a single
            // number, so such input passes this step and is judged by the mask check.
            if(!IPAddress.TryParse(mask, out var ipMask))
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_NetMask_Bad);
            }

            // A string can parse as an address yet fail this check; that case gets its own
            // suspicious-mask message rather than the bad-format one.
            if (!ipMask.IsValidCidrMask())
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_NetMask_Suspicious);
            }
            return ValidationResult.OK;
        }
    }
}
