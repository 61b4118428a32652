/*
 * Checks the device repository's rules for adding, updating and looking up devices. Adding skips a
 * serial that is already stored, and updating skips a serial that is not stored. Lookups by serial
 * or by endpoint return their matches in the order asked and drop keys that match nothing. Each
 * test starts a fresh TestProgram, resolves the repository from it, fills it from TestDevices.Make
 * and reads the devices back. TestDevices.Make derives every field from one small number, so a
 * test makes a clash by overriding a single field.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.AMCIPConfig.Core.Repositories;
using Xunit;

namespace Ixdalin.AMCIPConfig.Core.Tests
{
    /// <summary>
    /// The program's single <see cref="IDeviceRepository"/>.
    /// </summary>
    public sealed class DeviceRepositoryRulesTests
    {
        [Fact]
        public async Task AddIgnoresKnownIds_AndUpdateIgnoresUnknownIds()
        {
            using var program = new TestProgram();
            var repository = program.Resolve<IDeviceRepository>();

            await repository.AddAsync(TestDevices.Make(1));
            // Device 1 is already stored, so its renamed copy is dropped while device 2 in the
            // same call is still added. That is why the host name read next is still "AMC-91".
            await repository.AddAsync(TestDevices.Make(1, name: "AMC-ADDED"), TestDevices.Make(2));
            var added = (await repository.QueryAsync("AMC90001")).NetworkSettings.Hostname;
            // Device 1 is known and takes the new name. Device 3 is unknown and is not added,
            // which the id list below shows by holding only 90001 and 90002.
            await repository.UpdateAsync(TestDevices.Make(1, name: "AMC-UPDATED"), TestDevices.Make(3));

            Assert.Equal("AMC-91", added);
            Assert.Equal("AMC-UPDATED", (await repository.QueryAsync("AMC90001")).NetworkSettings.Hostname);
            // The ids are sorted because GetAllAsync promises no order.
            Assert.Equal(new[] { "AMC90001", "AMC90002" }, (await repository.GetAllAsync()).Select(x => x.Id).OrderBy(x => x));
        }

        [Fact]
        public async Task Query_FindsDevicesByIdAndByEndpoint()
        {
            using var program = new TestProgram();
            var repository = program.Resolve<IDeviceRepository>();
            await repository.AddAsync(TestDevices.Make(1), TestDevices.Make(2));

            // The results follow the order of the requested ids, 90002 before 90001. The unknown
            // AMC99999 is left out rather than returned as null.
            var byIds = await repository.QueryAsync(new[] { "AMC90002", "AMC99999", "AMC90001" });
            var byEndpoints = await repository.QueryAsync(new[] { IPEndPoint.Parse("192.0.2.102:10001"), IPEndPoint.Parse("192.0.2.102:10002") });

            Assert.Equal(new[] { "AMC90002", "AMC90001" }, byIds.Select(x => x.Id));
            Assert.Equal(new[] { "AMC90002" }, byEndpoints.Select(x => x.Id));
            // A single-serial query for an unknown serial gives null, unlike the list query, which
            // just omits it.
            Assert.Null(await repository.QueryAsync("AMC99999"));
            Assert.Equal("AMC90001", (await repository.QueryAsync(IPEndPoint.Parse("192.0.2.101:10001"))).Id);
        }

        /// <summary>
        /// Issue 3, mend 5: two devices sharing an endpoint (the duplicate-IP case) must not break
        /// the lookup by endpoint, for them or for any other device.
        /// </summary>
        [Fact]
        public async Task Query_ByEndpoint_WithTwoDevicesSharingIt_KeepsTheFirstAndFindsTheOthers()
        {
            using var program = new TestProgram();
            var repository = program.Resolve<IDeviceRepository>();
            await repository.AddAsync(TestDevices.Make(1), TestDevices.Make(2, endpoint: "192.0.2.101:10001"), TestDevices.Make(3));

            var shared = await repository.QueryAsync(IPEndPoint.Parse("192.0.2.101:10001"));
            var other = await repository.QueryAsync(IPEndPoint.Parse("192.0.2.103:10001"));

            // On the shared endpoint, the device added first is returned.
            Assert.Equal("AMC90001", shared.Id);
            Assert.Equal("AMC90003", other.Id);
        }
    }

    /// <summary>
    /// Small devices for the rules tests.
    /// </summary>
    internal static class TestDevices
    {
        /// <summary>
        /// Device n: serial AMC9000n, MAC 02-00-5E-90-00-0n, at 192.0.2.10n:10001, named AMC-9n,
        /// on DHCP unless a static address is given, no gateway.
        /// </summary>
        public static Device Make(int n, string name = null, string mac = null, string endpoint = null, string staticAddress = null,
            DeviceCapabilities capabilities = DeviceCapabilities.None, string password = null, bool requiresCustomKey = false)
        {
            var settings = new NetworkSettings(name ?? $"AMC-9{n}", 10001, staticAddress == null, IPAddress.Parse(staticAddress ?? "0.0.0.0"),
                false, IPAddress.Parse("255.255.255.0"), IPAddress.Parse("0.0.0.0"));

            return new Device(PhysicalAddress.Parse(mac ?? $"02-00-5E-90-00-0{n}"), $"AMC9000{n}", IPEndPoint.Parse(endpoint ?? $"192.0.2.10{n}:10001"),
                settings, capabilities, password.ToSecureString(), requiresCustomKey);
        }
    }
}
