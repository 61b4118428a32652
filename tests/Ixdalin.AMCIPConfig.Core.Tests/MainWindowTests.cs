/*
 * Drives the main window as a user would, through the console view with scripted input. Lines run
 * commands by name, set properties, select rows and close dialogs. The tests check the printed
 * output, the clipboard, the repositories and the row states. ScanAsync resolves the view model,
 * optionally from a lifetime scope that adds registrations, runs the scan and waits for the six
 * sample devices. TypeAsync queues lines, shows the view over them and returns what was printed.
 * Row gives a device's position for "select", and Device fetches its row model by serial. A
 * validation error appears in the output as "  ! message" under the line of the property that
 * failed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Ixdalin.AMCIPConfig.Contracts;
using Ixdalin.AMCIPConfig.Contracts.Services;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.AMCIPConfig.Core.Properties;
using Ixdalin.AMCIPConfig.Core.Repositories;
using Ixdalin.AMCIPConfig.Core.Services;
using Ixdalin.AMCIPConfig.Core.ViewModels;
using Ixdalin.AMCIPConfig.Views;
using Xunit;

namespace Ixdalin.AMCIPConfig.Core.Tests
{
    /// <summary>
    /// The jobs of the main window, typed at the console view of the program as <c>Program</c>
    /// joins it, on the sample devices.
    /// </summary>
    public sealed class MainWindowTests
    {
        /// <summary>
        /// Thirty-two digits, the length the display key validator accepts.
        /// </summary>
        private const string DisplayKey = "31415926535897932384626433832795";

        /// <summary>
        /// The scan adds devices after its command returns, hence the wait for all six. A scope is
        /// passed when a test needs extra registrations, such as a plugin.
        /// </summary>
        private static async Task<MainWindowViewModel> ScanAsync(TestProgram program, ILifetimeScope scope = null)
        {
            var viewModel = (MainWindowViewModel)(scope ?? program.Container).Resolve<IMainWindowViewModel>();
            await TestProgram.RunAsync(viewModel.ScanCommand);
            await TestProgram.WaitUntilAsync(() => viewModel.Devices.Count == 6);
            return viewModel;
        }

        private static async Task<string> TypeAsync(TestProgram program, MainWindowViewModel viewModel, params string[] lines)
        {
            // The lines are consumed in order while ShowAsync runs the view.
            program.Input.Add(lines);
            await program.Resolve<ConsoleView>().ShowAsync(viewModel);
            return program.Output;
        }

        private static int Row(MainWindowViewModel viewModel, string serialNo) => viewModel.Devices.ToList().FindIndex(d => d.SerialNo == serialNo);

        /// <summary>
        /// Single throws if the serial is missing or appears twice.
        /// </summary>
        private static MainWindowDeviceModel Device(MainWindowViewModel viewModel, string serialNo) => viewModel.Devices.Single(d => d.SerialNo == serialNo);

        [Fact]
        public async Task Scan_ListsTheDevicesWithStatusProgressAndIssues()
        {
            using var program = new TestProgram();
            var viewModel = (MainWindowViewModel)program.Resolve<IMainWindowViewModel>();

            var output = await TypeAsync(program, viewModel, "run ScanCommand", "show");

            foreach (var serialNo in new[] { "AMC100001", "AMC100002", "AMC200001", "AMC200002", "AMC100004" })
            {
                Assert.Contains("SerialNo=" + serialNo, output);
            }

            Assert.Contains("StatusLine = " + string.Format(Resources.StatusLine_NumDevices, 6), output);
            // Discovery progress is only required to end between 90 and 100.
            Assert.InRange(viewModel.DiscoveryProgress, 90, 100);
            // AMC100001 and AMC100004 share a host name, so both rows carry the duplicate-name
            // issue while AMC200001 has none.
            Assert.Equal(Resources.ToolTip_Issues_DuplicateName, Device(viewModel, "AMC100001").DeviceIssues);
            Assert.Equal(Resources.ToolTip_Issues_DuplicateName, Device(viewModel, "AMC100004").DeviceIssues);
            Assert.Equal(string.Empty, Device(viewModel, "AMC200001").DeviceIssues);
            // With more than one device having issues, the note switches to the multiple-issues
            // text.
            Assert.Contains("IssuesNote = " + Resources.Note_Issues_MultipleDetected, output);
            Assert.Contains("SerialNo: AMC100004", viewModel.IssuesToolTip);
        }

        [Fact]
        public async Task AddDevice_AddsTheDeviceAtTheAddressAndRefusesInvalidInput()
        {
            using var program = new TestProgram();
            var viewModel = (MainWindowViewModel)program.Resolve<IMainWindowViewModel>();

            // The first OK is refused because the address has an octet above 255 and the port is
            // above 65535. The corrected values then add the device.
            var output = await TypeAsync(program, viewModel, "run AddDeviceCommand",
                "set Address 192.0.2.300", "set Port 70000", "run OkCommand",
                "set Address 192.0.2.20", "set Port 10001", "run OkCommand");

            Assert.Contains("Address = 192.0.2.300" + Environment.NewLine + "  ! " + Resources.Validation_ErrorMsg_IP_Bad, output);
            Assert.Contains("Port = 70000" + Environment.NewLine + "  ! " + Resources.Validation_ErrorMsg_Port_MaxValue, output);
            Assert.Contains("refused: OkCommand is disabled", output);
            await TestProgram.WaitUntilAsync(() => viewModel.Devices.Count == 1);
            Assert.Equal("AMC200001", viewModel.Devices.Single().SerialNo);
            Assert.Equal(string.Format(Resources.StatusLine_NumDevices, 1), viewModel.StatusLine);
        }

        [Fact]
        public async Task DeviceReport_NamesTheDeviceAndItsIssuesAndCopies()
        {
            using var program = new TestProgram();
            var viewModel = await ScanAsync(program);

            // Opens the issue report of AMC100004, prints it, copies it to the clipboard and
            // closes it.
            var output = await TypeAsync(program, viewModel, $"run Devices[{Row(viewModel, "AMC100004")}].ShowDeviceIssuesCommand", "show", "run CopyCommand", "close");

            var report = program.Resolve<IClipboardService>().Text;
            Assert.Contains("AMC-LOBBY", report);
            Assert.Contains("AMC100004", report);
            Assert.Contains("- " + Resources.ToolTip_Issues_DuplicateName, report);
            Assert.Contains("ReportText = " + report, output);
        }

        [Fact]
        public async Task CredentialManager_TestsAndSavesKeysAndUnlocksTheDevices()
        {
            using var program = new TestProgram();
            var viewModel = await ScanAsync(program);
            // The clipboard is filled first so that PasteCommand later inserts this key.
            program.Resolve<IClipboardService>().Text = DisplayKey;

            // The dialog's rows follow the selection: [0] legacy, [1] display key, [2] custom key.
            var output = await TypeAsync(program, viewModel, $"select {Row(viewModel, "AMC100002")} {Row(viewModel, "AMC200001")} {Row(viewModel, "AMC200002")}",
                "run CredentialManagerCommand",
                "select 0", "run ProvideKeyCommand", "set Credential wrong", "set Credential amc2026", "run OkCommand",
                "select 1", "run UseFixedKeyCommand", "run RemoveCachedKeyCommand",
                "run ProvideDisplayKeyCommand", "set Credential 31415926535897932384626433832796", "run OkCommand", "show",
                "run PasteCommand", "run OkCommand",
                "select 2", "run ProvideKeyCommand", "set Credential Wrong-Secret-Key", "run OkCommand", "show",
                "set Credential Door2-Secret-Key", "run OkCommand",
                "run CloseCommand");

            Assert.Contains("Credential = wrong" + Environment.NewLine + "  ! " + Resources.Validation_ErrorMsg_Legacy_NotMatch, output);
            // Splitting on the message gives one more part than the number of times it occurs.
            Assert.Equal(2, output.Split("  ! " + Resources.Validation_ErrorMsg_KeyNotValidForDevice).Length - 1);
            Assert.Equal(CredentialType.DisplayKey, (await program.Resolve<ICredentialRepository>().GetCredentialAsync("AMC200001")).CredentialType);
            // Unlocking happens after the dialog closes, so the test waits for all three rows.
            await TestProgram.WaitUntilAsync(() => new[] { "AMC100002", "AMC200001", "AMC200002" }.All(d => Device(viewModel, d).DeviceState == DeviceState.Unlocked));
        }

        [Fact]
        public async Task ChangeCustomKey_ChangesTheKeyOnTheDeviceAndResetClearsIt()
        {
            using var program = new TestProgram();
            var viewModel = await ScanAsync(program);
            var tester = program.Resolve<ICredentialTesterService>();
            var newKey = new Credential("NewKey-2026".ToSecureString(), CredentialType.CustomKey);
            var displayKey = new Credential(DisplayKey.ToSecureString(), CredentialType.DisplayKey);

            // The first OK is refused because the two entries differ. After they are made equal,
            // "show" prints the page, including the strength display, before the change is
            // confirmed.
            var output = await TypeAsync(program, viewModel, $"select {Row(viewModel, "AMC200001")}", "run ChangeCustomKeyCommand",
                "run ChangeCustomKeyCommand", "set CredentialA NewKey-2026", "set CredentialB NewKey-2027", "run OkCommand",
                "set CredentialB NewKey-2026", "show", "run OkCommand", "close");

            Assert.Contains("CredentialB = NewKey-2027" + Environment.NewLine + "  ! " + Resources.Validation_ErrorMsg_CredentialsDoNotMatch, output);
            Assert.Contains("ShouldShowStrength = True", output);
            var device = await program.Resolve<IDeviceRepository>().QueryAsync("AMC200001");
            // The new custom key now opens the device and the display key no longer does. The
            // reset below makes the display key work again.
            Assert.True(await tester.TryCredentialAsync(device, newKey));
            Assert.False(await tester.TryCredentialAsync(device, displayKey));

            await TypeAsync(program, viewModel, "run ChangeCustomKeyCommand", "run ResetCustomKeyCommand", "close");

            Assert.True(await tester.TryCredentialAsync(device, displayKey));
        }

        [Fact]
        public async Task NetworkSettings_AreValidatedSavedAndShownByTheNextScan()
        {
            using var program = new TestProgram();
            var viewModel = await ScanAsync(program);

            var output = await TypeAsync(program, viewModel, $"select {Row(viewModel, "AMC100002")}", "run NetworkSettingsCommand",
                "set Device.Hostname", "set Device.Hostname AMC-BACKOFFICE",
                "set Device.StaticAddress 0.0.0.0", "set Device.StaticAddress 192.0.2.15",
                "set Device.GatewayAddress 198.51.100.1", "set Device.GatewayAddress 192.0.2.1",
                "run SaveCommand");

            Assert.Contains("Device.Hostname = " + Environment.NewLine + "  ! " + Resources.Validation_ErrorMsg_Hostname_EmptyString, output);
            Assert.Contains("Device.StaticAddress = 0.0.0.0" + Environment.NewLine + "  ! " + Resources.Validation_ErrorMsg_IP_Reserved, output);
            Assert.Contains("Device.GatewayAddress = 198.51.100.1" + Environment.NewLine + "  ! " + Resources.Validation_ErrorMsg_Gateway_and_StaticAddress_In_Different_Subnets, output);
            // After saving, the row waits in the Reload state. Only the next scan shows the new
            // name and address and clears RescanRequired.
            await TestProgram.WaitUntilAsync(() => Device(viewModel, "AMC100002").DeviceState == DeviceState.Reload);

            await TestProgram.RunAsync(viewModel.ScanCommand);

            await TestProgram.WaitUntilAsync(() => viewModel.Devices.Any(d => d.SerialNo == "AMC100002" && d.Name == "AMC-BACKOFFICE"));
            Assert.Equal("192.0.2.15", Device(viewModel, "AMC100002").CurrentAddress.ToString());
            Assert.False(Device(viewModel, "AMC100002").RescanRequired);
        }

        [Fact]
        public async Task ExportAndImport_BringTheListBack()
        {
            using var exporting = new TestProgram();
            var file = Path.Combine(Path.GetDirectoryName(exporting.DevicesFile), "list.mdx");
            var malformed = Path.Combine(Path.GetDirectoryName(exporting.DevicesFile), "malformed.mdx");
            // The import file is cut off after its first key, so import must fail.
            File.WriteAllText(malformed, "[{\"MacAddress\":");
            // Export and import each take the file path as their next input line. The failed
            // import prints an error and leaves the six scanned devices in place.
            var output = await TypeAsync(exporting, await ScanAsync(exporting), "run ExportCommand", file, "run ImportCommand", malformed);

            Assert.Contains("error: ", output);
            Assert.Equal(6, (await exporting.Resolve<IDeviceRepository>().GetAllAsync()).Count());

            // A second program starts with its own empty list, so the six devices can only come
            // from the file.
            using var importing = new TestProgram();
            var viewModel = (MainWindowViewModel)importing.Resolve<IMainWindowViewModel>();
            await TypeAsync(importing, viewModel, "run ImportCommand", file);

            await TestProgram.WaitUntilAsync(() => viewModel.Devices.Count == 6);
            Assert.Equal("AMC-STORE", Device(viewModel, "AMC100002").Name);
            // Importing stores the file's folder as the import and export directory.
            Assert.Equal(Path.GetDirectoryName(file), importing.Resolve<IAppOptionRepository>().Get().ImportExportDirectory);
        }

        [Fact]
        public async Task Plugin_IsListedAndItsDialogRunsOnTheSelectedDevices()
        {
            using var program = new TestProgram();
            var plugin = new TestPlugin();
            // The plugin is registered only in the child scope, which is why the view model is
            // resolved from that scope.
            using var scope = program.Container.BeginLifetimeScope(builder => builder.RegisterInstance<IPlugin>(plugin));
            var viewModel = await ScanAsync(program, scope);

            // Plugins[0] is the test plugin. Running its command shows its dialog for the selected
            // row, and the dialog's property is printed.
            var output = await TypeAsync(program, viewModel, $"select {Row(viewModel, "AMC200002")}", "show", "run Plugins[0].Command");

            Assert.Contains("ButtonTitle=Test plugin", output);
            Assert.Contains("PluginDevices = AMC200002", output);
        }

        /// <summary>
        /// A plugin whose dialog shows the serial numbers of its devices.
        /// </summary>
        private sealed class TestPlugin : IPlugin
        {
            public string Name => "Test plugin";

            public object Icon => null;

            public string ToolTip => "Shows the devices";

            /// <summary>
            /// An anonymous object serves as the dialog's view model, and the console view prints
            /// its PluginDevices property.
            /// </summary>
            public object CreateViewModel(PluginViewModelContext context) => new { PluginDevices = string.Join(",", context.Devices.Select(d => d.SerialNo)) };
        }
    }
}
