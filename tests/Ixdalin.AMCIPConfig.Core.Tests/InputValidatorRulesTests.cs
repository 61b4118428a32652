/*
 * Checks the input validators by subject type. Each case resolves the validator list for one
 * subject from a fresh program, runs IsValidAsync with a context, and hands the result to
 * AssertResult. The contexts carry extra data: IPAddressValidationContext holds a mask and a
 * static address, and DeviceValidationContext holds devices and whether the key is new. The last
 * test joins validator lists and shows that the first failure in list order decides the message,
 * and that a validator that throws yields the internal-error message.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Properties;
using Ixdalin.AMCIPConfig.Core.Services;
using Ixdalin.AMCIPConfig.Core.Validators;
using Xunit;

namespace Ixdalin.AMCIPConfig.Core.Tests
{
    /// <summary>
    /// The input validators as <see cref="IValidatorProvider"/> hands them out, run through
    /// <c>IsValidAsync</c> as the view models run them.
    /// </summary>
    public sealed class InputValidatorRulesTests
    {
        private static async Task<ValidationResult> ValidateAsync(SubjectType subjectType, ValidationContext context, object subject)
        {
            using var program = new TestProgram();
            // A new program per call keeps the cases from sharing validator state.
            return await program.Resolve<IValidatorProvider>().GetValidators(subjectType).IsValidAsync(context, subject);
        }

        /// <summary>
        /// Passes when the result is OK for no expected resource, else when its message is that
        /// resource's text (up to a "{0}" it may hold).
        /// </summary>
        internal static void AssertResult(string expectedResource, ValidationResult result)
        {
            if (expectedResource == null)
            {
                Assert.True(result.Success, result.ErrorMessage);
                return;
            }

            Assert.False(result.Success);
            // Only the part of the resource before "{0}" is compared, so a message with a value
            // filled in still matches. For example, a resource "Too long: {0}" matches "Too long:
            // 15".
            Assert.StartsWith(Resources.ResourceManager.GetString(expectedResource).Split("{0}")[0], result.ErrorMessage);
        }

        [Theory]
        [InlineData(SubjectType.HostName, "", nameof(Resources.Validation_ErrorMsg_Hostname_EmptyString))]
        [InlineData(SubjectType.HostName, "AMC-0123456789A", nameof(Resources.Validation_ErrorMsg_Hostname_TooLong))]
        [InlineData(SubjectType.HostName, "AMC_01", nameof(Resources.Validation_ErrorMsg_Hostname_Chars))]
        [InlineData(SubjectType.HostName, "-AMC01", nameof(Resources.Validation_Error_Hostname_StartEnd))]
        [InlineData(SubjectType.HostName, "AMC01-", nameof(Resources.Validation_Error_Hostname_StartEnd))]
        [InlineData(SubjectType.HostName, "1AMC", nameof(Resources.Validation_Error_Hostname_NameFormat))]
        [InlineData(SubjectType.HostName, "AMC-0123456789", null)]
        [InlineData(SubjectType.IPNetworkMask, "", nameof(Resources.Validation_ErrorMsg_Mask_EmptyString))]
        [InlineData(SubjectType.IPNetworkMask, "mask", nameof(Resources.Validation_ErrorMsg_NetMask_Bad))]
        [InlineData(SubjectType.IPNetworkMask, "255.0.255.0", nameof(Resources.Validation_ErrorMsg_NetMask_Suspicious))]
        [InlineData(SubjectType.IPNetworkMask, "255.255.255.0", null)]
        [InlineData(SubjectType.NetworkPort, "", nameof(Resources.Validation_ErrorMsg_Port_EmptyString))]
        [InlineData(SubjectType.NetworkPort, "ten", nameof(Resources.Validation_ErrorMsg_Port_NotANumber))]
        [InlineData(SubjectType.NetworkPort, "0", nameof(Resources.Validation_ErrorMsg_Port_MinValue))]
        [InlineData(SubjectType.NetworkPort, "65536", nameof(Resources.Validation_ErrorMsg_Port_MaxValue))]
        [InlineData(SubjectType.NetworkPort, "65535", null)]
        [InlineData(SubjectType.DisplayKey, "", nameof(Resources.Validation_ErrorMsg_DisplayKey_EmptyString))]
        [InlineData(SubjectType.DisplayKey, "3141592653589793238462643383279", nameof(Resources.Validation_ErrorMsg_DisplayKey_Incomplete))]
        [InlineData(SubjectType.DisplayKey, "314159265358979323846264338327950", nameof(Resources.Validation_ErrorMsg_DisplayKey_TooLong))]
        [InlineData(SubjectType.DisplayKey, "3141592653589793238462643383279X", nameof(Resources.Validation_ErrorMsg_DisplayKey_Error))]
        [InlineData(SubjectType.DisplayKey, "31415926535897932384626433832795", null)]
        public async Task Input_IsCheckedByTheRulesOfItsSubject(SubjectType subjectType, string subject, string expected)
        {
            AssertResult(expected, await ValidateAsync(subjectType, new ValidationContext(), subject));
        }

        /// <summary>
        /// Zero characters are too short, 8192 pass and 8193 are too long.
        /// </summary>
        [Theory]
        [InlineData(0, nameof(Resources.Validation_ErrorMsg_CustomKey_TooShort))]
        [InlineData(8193, nameof(Resources.Validation_ErrorMsg_CustomKey_TooLong))]
        [InlineData(8192, null)]
        public async Task CustomKey_LengthIsChecked(int length, string expected)
        {
            AssertResult(expected, await ValidateAsync(SubjectType.CustomKey, new ValidationContext(), new string('k', length)));
        }

        [Theory]
        [InlineData("192.0.2.256", null, null, nameof(Resources.Validation_ErrorMsg_IP_Bad))]
        [InlineData("127.0.0.1", null, null, nameof(Resources.Validation_ErrorMsg_IP_Reserved))]
        [InlineData("192.0.2.255", "255.255.255.0", null, nameof(Resources.Validation_ErrorMsg_IP_SubnetReserved))]
        [InlineData("198.51.100.1", "255.255.255.0", "192.0.2.10", nameof(Resources.Validation_ErrorMsg_Gateway_and_StaticAddress_In_Different_Subnets))]
        [InlineData("198.51.100.1", null, "192.0.2.10", null)]
        [InlineData("192.0.2.1", "255.255.255.0", "192.0.2.10", null)]
        public async Task IPAddress_IsCheckedAgainstTheMaskAndTheStaticAddress(string address, string mask, string staticAddress, string expected)
        {
            AssertResult(expected, await ValidateAsync(SubjectType.IPAddress, new IPAddressValidationContext(mask, staticAddress), address));
        }

        /// <summary>
        /// The password must not be empty, "amc2026-1" is too long, a non-ASCII character is
        /// refused, and a mismatch with either device fails. A new key is accepted without
        /// matching.
        /// </summary>
        [Theory]
        [InlineData("", false, "amc2026", nameof(Resources.Validation_ErrorMsg_Legacy_EmptyString))]
        [InlineData("amc2026-1", false, "amc2026", nameof(Resources.Validation_ErrorMsg_Legacy_TooLong))]
        [InlineData("amc2026ü", false, "amc2026", nameof(Resources.Validation_ErrorMsg_Only_ASCII_Chars))]
        [InlineData("amc2026", false, "amc2026", null)]
        [InlineData("amc2026", false, "amc2027", nameof(Resources.Validation_ErrorMsg_Legacy_NotMatch))]
        [InlineData("new-key", true, "amc2026", null)]
        public async Task LegacyPassword_MustMatchEveryDeviceUnlessNew(string password, bool isNew, string secondPassword, string expected)
        {
            // Device 1 always holds "amc2026". Device 2's password varies per case, so a key that
            // matches one device but not the other fails.
            var devices = new[] { TestDevices.Make(1, password: "amc2026"), TestDevices.Make(2, password: secondPassword) };

            AssertResult(expected, await ValidateAsync(SubjectType.LegacyKey, new DeviceValidationContext(devices, isNew), password));
        }

        [Fact]
        public async Task IsValidAsync_FirstFailingValidatorInOrderWins_AndAThrowingOneGivesTheInternalError()
        {
            using var program = new TestProgram();
            var provider = program.Resolve<IValidatorProvider>();
            var hostname = provider.GetValidators(SubjectType.HostName);
            var port = provider.GetValidators(SubjectType.NetworkPort);
            var context = new ValidationContext();

            // Both lists fail on the empty string, so only their order decides which message is
            // returned.
            var hostnameFirst = await hostname.Concat(port).IsValidAsync(context, "");
            var portFirst = await port.Concat(hostname).IsValidAsync(context, "");
            // The legacy password validator throws on a context without devices.
            var throwing = await hostname.Concat(provider.GetValidators(SubjectType.LegacyKey)).IsValidAsync(context, "AMC-01");

            Assert.Equal(Resources.Validation_ErrorMsg_Hostname_EmptyString, hostnameFirst.ErrorMessage);
            Assert.Equal(Resources.Validation_ErrorMsg_Port_EmptyString, portFirst.ErrorMessage);
            // "AMC-01" passes the host name checks, so the legacy validator is reached, throws,
            // and the throw becomes the internal-error result.
            AssertResult(nameof(Resources.Validation_ErrorMsg_InternalError), throwing);
        }
    }
}
