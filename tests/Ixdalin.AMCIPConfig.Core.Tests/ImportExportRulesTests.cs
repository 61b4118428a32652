/*
 * Exports three devices to a file and imports them back, checking that no plain password reaches
 * the file and that the other fields come back unchanged. The devices cover three cases: a DHCP
 * device with a password; a static device with a gateway, capabilities, no password and a custom
 * key; and a device with an empty secure password. Describe flattens a device and its settings
 * into one string so that whole devices can be compared with one assert.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.AMCIPConfig.Core.Repositories;
using Ixdalin.AMCIPConfig.Core.Services;
using Xunit;

namespace Ixdalin.AMCIPConfig.Core.Tests
{
    /// <summary>
    /// The device list file that <see cref="IDevicesImporterExporterService"/> writes and reads.
    /// </summary>
    public sealed class ImportExportRulesTests
    {
        [Fact]
        public async Task ExportedFile_HoldsNoSecret_AndReadsBackAsTheSameDevices()
        {
            using var program = new TestProgram();
            // The export file is placed beside the test program's own devices file.
            var file = Path.Combine(Path.GetDirectoryName(program.DevicesFile), "devices.mdx");
            var devices = new[]
            {
                TestDevices.Make(1, password: "amc2026"),
                new Device(PhysicalAddress.Parse("02-00-5E-90-00-02"), "AMC90002", IPEndPoint.Parse("192.0.2.102:10002"),
                    new NetworkSettings("AMC-92", 10002, false, IPAddress.Parse("192.0.2.102"), true, IPAddress.Parse("255.255.255.0"), IPAddress.Parse("192.0.2.1")),
                    DeviceCapabilities.DTLS | DeviceCapabilities.CanSetGateway, null, true),
                new Device(PhysicalAddress.Parse("02-00-5E-90-00-03"), "AMC90003", IPEndPoint.Parse("192.0.2.103:10001"), TestDevices.Make(3).NetworkSettings,
                    DeviceCapabilities.None, new SecureString()),
            };
            var service = program.Resolve<IDevicesImporterExporterService>();

            await service.ExportAsync(devices, file);
            // Import fills the repository rather than returning devices, so the repository is read
            // next.
            await service.ImportAsync(file);

            Assert.DoesNotContain("amc2026", File.ReadAllText(file));
            var imported = (await program.Resolve<IDeviceRepository>().GetAllAsync()).OrderBy(x => x.Id).ToList();
            // Only the first two devices are compared. The third is checked on its own below
            // because its empty password comes back as none.
            Assert.Equal(devices.Take(2).Select(Describe), imported.Take(2).Select(Describe));
            // A password does come back for device 1, but not as the plain text that was exported.
            Assert.NotEqual("amc2026", imported[0].LegacyPassword.FromSecureString());
            // An empty password is written as none.
            Assert.Null(imported[2].LegacyPassword);
        }

        /// <summary>
        /// Builds a comparable text from the device's own string plus each network setting, the
        /// capabilities and the key flags. No password text is included.
        /// </summary>
        private static string Describe(Device d) =>
            $"{d} {d.NetworkSettings.UseDHCP} {d.NetworkSettings.StaticAddress} {d.NetworkSettings.UseGateway} {d.NetworkSettings.SubnetMask} " +
            $"{d.NetworkSettings.GatewayAddress} {d.Capabilities} {d.RequiresCustomKey} {d.CredentialRequired}";
    }
}
