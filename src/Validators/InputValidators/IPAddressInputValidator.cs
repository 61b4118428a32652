/*
 * Validates IP address text for SubjectType.IPAddress. IsValidAsync converts SecureStrings with
 * FromSecureString and passes the text, with the context, to Match. Match parses the text, applies
 * its checks in order and returns the first failure. When the context is an
 * IPAddressValidationContext, its NetMask and StaticAddress enable the subnet checks; any other
 * context type gets only the parse and reserved-address checks.
 */
using System; using System.Net;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Properties;

namespace Ixdalin.AMCIPConfig.Core.Validators.InputValidators
{
    internal sealed class IPAddressInputValidator : IInputValidator
    {
        public Task<ValidationResult> IsValidAsync(ValidationContext context, object subject,
            CancellationToken cancellationToken)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // Null is reported as a bad address, as empty text is; any other subject type throws.
            var result = subject switch
            {
                null => ValidationResult.Error(Resources.Validation_ErrorMsg_IP_Bad),
                string str => Match(context, str),
                SecureString s => Match(context, s.FromSecureString()),
                _ => throw new NotSupportedException("This policy just supports String and SecureStrings!")
            };

            return Task.FromResult(result);
        }

        public bool Supports(SubjectType subjectType)
        {
            return subjectType == SubjectType.IPAddress;
        }

        private static ValidationResult Match(ValidationContext context, string ip)
        {
            // TryParse also returns false for null or empty text, so these get the bad-address
            // message.
            if (!IPAddress.TryParse(ip, out var address))
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_IP_Bad);
            }

            IPAddress staticAddress = null;
            IPAddress netMask = null;

            if (context is IPAddressValidationContext ipAddressContext)
            {
                staticAddress = ipAddressContext.StaticAddress;
                netMask = ipAddressContext.NetMask;
            }

            if (address.IsReserved())
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_IP_Reserved);
            }

            // This check needs only the mask. It runs after the plain reserved check, so a
            // reserved address always gets that message first.
            if (netMask != null
                && address.IsSubnetReserved(netMask))
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_IP_SubnetReserved);
            }

            // This check needs both the mask and the static address. The address must then fall in
            // the static address's subnet under that mask, as InSameSubnet reports.
            if (netMask != null
                && staticAddress != null
                && !address.InSameSubnet(staticAddress, netMask))
            {
                return ValidationResult.Error(Resources.Validation_ErrorMsg_Gateway_and_StaticAddress_In_Different_Subnets);
            }

            return ValidationResult.OK;
        }
    }
}
