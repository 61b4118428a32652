/*
 * Checks the IPv4 helper extensions on IPAddress, the equality of NetworkSettings, and the gateway
 * check of the network settings dialog's model. The address tests are theories: each row parses
 * its strings and compares one extension's answer with the expected flag. The last test builds the
 * program through TestProgram, maps a device into the dialog model, and polls that model's errors
 * after each change of mask, because it waits for them with WaitUntilAsync instead of reading them
 * at once.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using AutoMapper;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.AMCIPConfig.Core.Properties;
using Ixdalin.AMCIPConfig.Core.Services;
using Xunit;

namespace Ixdalin.AMCIPConfig.Core.Tests
{
    /// <summary>
    /// Address arithmetic, the equality of network settings, and the network settings dialog's
    /// model.
    /// </summary>
    public sealed class NetworkRulesTests
    {
        [Theory]
        [InlineData("0.1.2.3", true)]
        [InlineData("1.0.0.0", false)]
        [InlineData("127.0.0.1", true)]
        [InlineData("169.254.10.1", true)]
        [InlineData("169.255.0.1", false)]
        [InlineData("224.0.0.1", true)]
        [InlineData("240.0.0.1", true)]
        [InlineData("255.255.255.255", true)]
        [InlineData("223.255.255.255", false)]
        [InlineData("192.0.2.1", false)]
        public void IsReserved_HoldsForTheReservedRanges(string address, bool expected)
        {
            Assert.Equal(expected, IPAddress.Parse(address).IsReserved());
        }

        [Theory]
        [InlineData("192.0.2.0", "255.255.255.0", true)]
        [InlineData("192.0.2.255", "255.255.255.0", true)]
        [InlineData("192.0.2.1", "255.255.255.0", false)]
        [InlineData("192.0.2.8", "255.255.255.248", true)]
        [InlineData("192.0.2.15", "255.255.255.248", true)]
        [InlineData("192.0.2.9", "255.255.255.248", false)]
        public void IsSubnetReserved_HoldsForTheNetworkAndBroadcastAddresses(string address, string mask, bool expected)
        {
            Assert.Equal(expected, IPAddress.Parse(address).IsSubnetReserved(IPAddress.Parse(mask)));
        }

        [Theory]
        [InlineData("192.0.2.1", "255.255.255.0", true)]
        [InlineData("192.0.2.14", "255.255.255.248", true)]
        [InlineData("192.0.2.1", "255.255.255.248", false)]
        [InlineData("198.51.100.10", "255.255.255.0", false)]
        public void InSameSubnet_ComparesTheNetworkParts(string address, string mask, bool expected)
        {
            Assert.Equal(expected, IPAddress.Parse(address).InSameSubnet(IPAddress.Parse("192.0.2.10"), IPAddress.Parse(mask)));
        }

        [Theory]
        [InlineData("255.255.255.0", true)]
        [InlineData("255.255.255.252", true)]
        [InlineData("128.0.0.0", true)]
        [InlineData("255.255.255.254", false)]
        [InlineData("255.255.255.255", false)]
        [InlineData("255.0.255.0", false)]
        [InlineData("0.255.255.0", false)]
        [InlineData("0.0.0.0", false)]
        public void IsValidCidrMask_HoldsForOneBlockOfOnes(string mask, bool expected)
        {
            Assert.Equal(expected, IPAddress.Parse(mask).IsValidCidrMask());
        }

        /// <summary>
        /// Together the rows show that the hostname compares without case, the static address
        /// counts only with DHCP off, and the gateway counts only when it is used.
        /// </summary>
        [Theory]
        [InlineData("amc-01", true, "192.0.2.10", false, "192.0.2.1", true)]
        [InlineData("AMC-02", true, "192.0.2.10", false, "192.0.2.1", false)]
        [InlineData("AMC-01", true, "192.0.2.11", false, "192.0.2.1", true)]
        [InlineData("AMC-01", false, "192.0.2.11", false, "192.0.2.1", false)]
        [InlineData("AMC-01", false, "192.0.2.10", false, "192.0.2.2", true)]
        [InlineData("AMC-01", false, "192.0.2.10", true, "192.0.2.2", false)]
        public void NetworkSettings_Equals_IgnoresCaseAndUnusedAddresses(string hostname, bool useDhcp, string staticAddress, bool useGateway, string gateway, bool expected)
        {
            // Only the name, static address and gateway differ between the two sides; the DHCP and
            // gateway flags come from the row and the port and mask are fixed, so both sides share
            // them.
            NetworkSettings Settings(string name, string address, string gatewayAddress) => new NetworkSettings(name, 10001, useDhcp,
                IPAddress.Parse(address), useGateway, IPAddress.Parse("255.255.255.0"), IPAddress.Parse(gatewayAddress));
            var left = Settings("AMC-01", "192.0.2.10", "192.0.2.1");
            var right = Settings(hostname, staticAddress, gateway);

            Assert.Equal(expected, left.Equals(right));
            // Both orders are checked so that a comparison that holds in one direction only fails
            // the test.
            Assert.Equal(expected, right.Equals(left));
            // Equal settings must share a hash code, while unequal ones may collide, so the check
            // is skipped when the row expects inequality.
            Assert.True(!expected || left.GetHashCode() == right.GetHashCode());
        }

        /// <summary>
        /// Issue 3, mend 8: changing the mask re-checks the gateway against the static address's
        /// subnet, both ways.
        /// </summary>
        [Fact]
        public async Task NetworkSettingsModel_ChangingTheMask_RechecksTheGateway()
        {
            using var program = new TestProgram();
            var device = new Device(PhysicalAddress.Parse("02-00-5E-90-00-01"), "AMC90001", IPEndPoint.Parse("192.0.2.10:10001"),
                new NetworkSettings("AMC-91", 10001, false, IPAddress.Parse("192.0.2.10"), true, IPAddress.Parse("255.255.255.0"), IPAddress.Parse("192.0.2.1")),
                DeviceCapabilities.CanSetGateway);
            // The mapper builds the dialog model from a pair of the container's validator provider
            // and the device.
            var model = program.Resolve<IMapper>().Map<NetworkSettingsDeviceModel>((program.Resolve<IValidatorProvider>(), device));
            string GatewayError() => model.GetErrors(nameof(model.GatewayAddress)).Cast<string>().FirstOrDefault();
            // The device starts valid, so the test first waits for any errors to clear; after
            // that, a gateway error can only come from the mask change.
            await TestProgram.WaitUntilAsync(() => !model.HasErrors);

            model.SubnetMask = "255.255.255.248";
            await TestProgram.WaitUntilAsync(() => GatewayError() == Resources.Validation_ErrorMsg_Gateway_and_StaticAddress_In_Different_Subnets);

            model.SubnetMask = "255.255.255.0";
            await TestProgram.WaitUntilAsync(() => GatewayError() == null);
        }
    }
}
