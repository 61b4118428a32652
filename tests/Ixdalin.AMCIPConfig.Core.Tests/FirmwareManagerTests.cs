/*
 * Runs the firmware upgrade end to end through the console view. A scan fills the main window with
 * six devices, and scripted input lines then select two rows, open the firmware manager, step
 * through its pages, pick a firmware file and start the upgrade. The firmware file is found by
 * walking up from the test binaries. The printed output is checked page by page, and a
 * StageRecorder on the messenger collects every reported upgrade stage. Afterwards the firmware
 * service is asked for the application version the device now reports.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Common;
using Ixdalin.AMCIPConfig.Core.Messages;
using Ixdalin.AMCIPConfig.Core.Properties;
using Ixdalin.AMCIPConfig.Core.Repositories;
using Ixdalin.AMCIPConfig.Core.Services;
using Ixdalin.AMCIPConfig.Core.ViewModels;
using Ixdalin.AMCIPConfig.Views;
using Ixdalin.Net.Amc.Communications.FirmwareManagement;
using Xunit;

namespace Ixdalin.AMCIPConfig.Core.Tests
{
    /// <summary>
    /// The firmware manager, typed at the console view of the program as <c>Program</c> joins it.
    /// </summary>
    public sealed class FirmwareManagerTests
    {
        [Fact]
        public async Task FirmwareManager_UpgradesTheAnsweringDevices()
        {
            using var program = new TestProgram();
            var stages = new ConcurrentQueue<string>();
            program.Resolve<IMessenger>().Register(new StageRecorder(stages));
            var mainWindow = (MainWindowViewModel)program.Resolve<IMainWindowViewModel>();
            await TestProgram.RunAsync(mainWindow.ScanCommand);
            // The scan adds devices after its command returns, so the test waits for all six rows.
            await TestProgram.WaitUntilAsync(() => mainWindow.Devices.Count == 6);
            // The "select" input takes row positions, so the serials are mapped to their current
            // indexes in scan order.
            var rows = mainWindow.Devices.Select(d => d.SerialNo).ToList();
            var firmware = Path.Combine(FindUp("stubs"), "sample-firmware.amc");

            // AMC100001 answers and AMC100003 does not, as the asserts below show. One of the
            // NextCommand steps is expected to be refused before a firmware file is chosen. The
            // two "show" lines print the page before and after the firmware is selected.
            program.Input.Add($"select {rows.IndexOf("AMC100001")} {rows.IndexOf("AMC100003")}", "run FirmwareManagerCommand",
                "run NextCommand", "run NextCommand", "show",
                "run CurrentPage.SelectFirmwareCommand", firmware, "show", "run NextCommand", "show", "run CloseCommand");
            await program.Resolve<ConsoleView>().ShowAsync(mainWindow);

            var output = program.Output;
            Assert.Contains("Id=AMC100001, Name=AMC-LOBBY, CurrentBootloader=0.1.2, CurrentApplication=1.0.5, NewFirmware=, UpgradeStage=, Progress=0, HintMsg=" + Environment.NewLine, output);
            // A device that does not answer keeps empty versions and gets the did-not-respond
            // hint.
            Assert.Contains("Id=AMC100003, Name=AMC-GARAGE, CurrentBootloader=, CurrentApplication=, NewFirmware=, UpgradeStage=, Progress=0, HintMsg=" + Resources.Hint_Msg_Device_Did_not_respond, output);
            Assert.Contains("refused: NextCommand is disabled", output);
            Assert.Contains("CurrentPage.SelectedFirmware.Version = 1.2.3", output);
            // After the upgrade, the answering device reports application 1.2.3, stage Restarting
            // and progress 100.
            Assert.Contains("Id=AMC100001, Name=AMC-LOBBY, CurrentBootloader=0.1.2, CurrentApplication=1.2.3, UpgradeStage=Restarting, Progress=100, HintMsg=" + Environment.NewLine, output);
            Assert.Contains("CanShowCloseButton = True", output);
            Assert.Contains("== FirmwareManagerViewModel closed ==", output);
            // Distinct keeps first-seen order. So every stage of FirmwareDownloadStage must be
            // reported at least once, and each for the first time in its declared order.
            Assert.Equal(Enum.GetNames<FirmwareDownloadStage>(), stages.Distinct());
            var device = await program.Resolve<IDeviceRepository>().QueryAsync("AMC100001");
            Assert.Equal("1.2.3", (await program.Resolve<IFirmwareService>().GetFirmwareVersionAsync(device)).Application);
        }

        /// <summary>
        /// Climbs from the test binary folder through its parents until one contains the named
        /// folder, and returns that folder's full path.
        /// </summary>
        private static string FindUp(string folder)
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(directory.FullName, folder)))
            {
                directory = directory.Parent;
            }

            return Path.Combine(directory.FullName, folder);
        }

        private sealed class StageRecorder : IMessageHandler<FirmwareUpgradeProgressMessage>
        {
            private readonly ConcurrentQueue<string> _stages;

            public StageRecorder(ConcurrentQueue<string> stages) => _stages = stages;

            /// <summary>
            /// Records only the stage name of each progress message. Repeats are kept here and
            /// removed by the assert.
            /// </summary>
            public Task HandleAsync(FirmwareUpgradeProgressMessage message)
            {
                _stages.Enqueue(message.Stage);
                return Task.CompletedTask;
            }
        }
    }
}
