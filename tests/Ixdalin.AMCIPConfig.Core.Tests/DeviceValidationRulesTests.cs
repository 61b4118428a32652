/*
 * Checks the device validation service against devices held in the repository. The theory builds
 * two devices that match in exactly one setting and expects exactly one issue text for that
 * setting. The fact registers a handler that queues every DeviceIssuesChangedMessage from the
 * messenger, then adds, updates and removes devices. Because re-validation and publishing finish
 * after the repository call returns, the test waits on the queue length or on the service result
 * instead of asserting at once.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Common;
using Ixdalin.AMCIPConfig.Core.Messages;
using Ixdalin.AMCIPConfig.Core.Properties;
using Ixdalin.AMCIPConfig.Core.Repositories;
using Ixdalin.AMCIPConfig.Core.Services;
using Xunit;

namespace Ixdalin.AMCIPConfig.Core.Tests
{
    /// <summary>
    /// The device validators as <see cref="IDeviceValidationService"/> runs them on the devices of
    /// the repository.
    /// </summary>
    public sealed class DeviceValidationRulesTests
    {
        /// <summary>
        /// The "Hostname" case is issue 3, mend 6: host names that differ only in case are duplicates.
        /// </summary>
        [Theory]
        [InlineData("Hostname", nameof(Resources.ToolTip_Issues_DuplicateName))]
        [InlineData("Mac", nameof(Resources.ToolTip_Issues_DuplicateMAC))]
        [InlineData("StaticAddress", nameof(Resources.ToolTip_Issues_DuplicateStaticIP))]
        [InlineData("EndPoint", nameof(Resources.ToolTip_Issues_DuplicateIP))]
        [InlineData("NoAddress", nameof(Resources.ToolTip_Issues_NotReachable))]
        public async Task Device_SharingASettingWithAnother_HasTheIssueOfThatSetting(string shared, string expected)
        {
            using var program = new TestProgram();
            var service = program.Resolve<IDeviceValidationService>();
            // The first device has static address 192.0.2.51. The second gets .52 unless the case
            // is StaticAddress, so only the chosen setting clashes.
            var first = TestDevices.Make(1, staticAddress: "192.0.2.51");
            var second = TestDevices.Make(2,
                name: shared == "Hostname" ? "amc-91" : null,
                mac: shared == "Mac" ? "02-00-5E-90-00-01" : null,
                endpoint: shared == "EndPoint" ? "192.0.2.101:10001" : shared == "NoAddress" ? "0.0.0.0:10001" : null,
                staticAddress: shared == "StaticAddress" ? "192.0.2.51" : "192.0.2.52");
            await program.Resolve<IDeviceRepository>().AddAsync(first, second);

            // Comparing against a one-element array also proves that no second issue is reported
            // for the device.
            Assert.Equal(new[] { Resources.ResourceManager.GetString(expected) }, await service.GetValidationErrorsAsync(second));
        }

        [Fact]
        public async Task Duplicate_IsPublishedForTheOtherDevices_AndClearedByAChangeOrAnInvalidation()
        {
            using var program = new TestProgram();
            var service = program.Resolve<IDeviceValidationService>();
            var repository = program.Resolve<IDeviceRepository>();
            var issues = new IssuesHandler();
            program.Resolve<IMessenger>().Register(issues);
            var first = TestDevices.Make(1);
            // Device 2 is renamed to AMC-91 and so clashes with device 1. Both are added in one
            // call.
            await repository.AddAsync(first, TestDevices.Make(2, name: "AMC-91"));
            await repository.AddAsync(TestDevices.Make(3, name: "AMC-91"));
            // Two messages are expected. The first names only AMC90001. The last, sent after
            // device 3 joins the clash, names AMC90001 and AMC90002.
            await TestProgram.WaitUntilAsync(() => issues.Messages.Count == 2);

            Assert.Equal(new[] { "AMC90001" }, issues.Messages.First().Devices.Select(x => x.Id));
            Assert.Equal(new[] { "AMC90001", "AMC90002" }, issues.Messages.Last().Devices.Select(x => x.Id).OrderBy(x => x));

            // Giving devices 2 and 3 back their own names removes the clash. The predicate blocks
            // on .Result because WaitUntilAsync takes a plain boolean check.
            await repository.UpdateAsync(TestDevices.Make(2), TestDevices.Make(3));
            await TestProgram.WaitUntilAsync(() => service.GetValidationErrorsAsync(first).Result.Count == 0);

            // Device 4 brings the clash back, so the test can show that RemoveAllAsync also clears
            // the issue of device 1.
            await repository.AddAsync(TestDevices.Make(4, name: "AMC-91"));
            await TestProgram.WaitUntilAsync(() => issues.Messages.Count == 3);
            await repository.RemoveAllAsync();
            await TestProgram.WaitUntilAsync(() => service.GetValidationErrorsAsync(first).Result.Count == 0);
        }

        /// <summary>
        /// Collects each published issues message. A concurrent queue lets the test read Count
        /// while the messenger enqueues.
        /// </summary>
        private sealed class IssuesHandler : IMessageHandler<DeviceIssuesChangedMessage>
        {
            public ConcurrentQueue<DeviceIssuesChangedMessage> Messages { get; } = new ConcurrentQueue<DeviceIssuesChangedMessage>();

            public Task HandleAsync(DeviceIssuesChangedMessage message)
            {
                Messages.Enqueue(message);
                return Task.CompletedTask;
            }
        }
    }
}
