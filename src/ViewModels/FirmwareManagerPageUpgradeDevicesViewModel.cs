/*
 * Runs the firmware upgrade of every row that has a new firmware at the same time and keeps the
 * rows up to date from progress messages the messenger delivers. UpgradeAsync starts one task per
 * such row; each task looks up the row's device in the context by Id, hands the firmware stream
 * and the shared cancellation token to the service, and afterwards writes the new version into the
 * row unless a hint was set. HandleAsync finds the row by the message's device Id and copies stage
 * and progress, plus the exception text when StageNo is -1. CancelAsync and Dispose cancel the
 * same token, and the Close button appears only once every task has finished.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Common;
using Ixdalin.AMCIPConfig.Core.Messages;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.AMCIPConfig.Core.Services;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    /// <summary>
    /// Last page of the firmware manager: upgrades every device that has a new firmware, all at the
    /// same time, and shows each one's progress in its row.
    /// </summary>
    internal sealed class FirmwareManagerPageUpgradeDevicesViewModel : ViewModel, IFirmwareManagerPageViewModel, IMessageHandler<FirmwareUpgradeProgressMessage>
    {
        private readonly IDeviceUpgradeFirmwareService _upgradeService;
        private readonly IMessenger _messenger;
        private readonly ViewModelContext _context;
        /// <summary>
        /// One token source for all rows, so a single Cancel from CancelAsync or Dispose reaches
        /// every running upgrade at once.
        /// </summary>
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        /// <summary>
        /// Backs CanShowCloseButton; it stays false until UpgradeAsync has awaited all its tasks.
        /// </summary>
        private bool _upgradesEnded;

        public FirmwareManagerPageUpgradeDevicesViewModel(IDeviceUpgradeFirmwareService upgradeService,
            IMessenger messenger,
            ViewModelContext context,
            ObservableCollection<FirmwareManagerDeviceModel> devices)
        {
            _upgradeService = upgradeService ?? throw new ArgumentNullException(nameof(upgradeService));
            _messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            _context = context ?? throw new ArgumentNullException(nameof(context));
            Devices = devices ?? throw new ArgumentNullException(nameof(devices));

            // Unregistered in Dispose.
            _messenger.Register(this);
        }

        public ObservableCollection<FirmwareManagerDeviceModel> Devices { get; }

        /// <summary>
        /// Next is never enabled on this page.
        /// </summary>
        public bool CanEnableNextButton => false;

        public bool CanShowCloseButton
        {
            get => _upgradesEnded;
            private set => SetProperty(ref _upgradesEnded, value);
        }

        public Task CancelAsync()
        {
            _cancellation.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Upgrades the devices; the service reports failures by message rather than throwing.
        /// </summary>
        public async Task UpgradeAsync()
        {
            // Rows whose NewFirmware is null are skipped. If any task throws, the await rethrows
            // and the next line does not run, so the Close button stays hidden. After
            // ConfigureAwait(false) the property can be set off the UI thread; the wizard's
            // handler moves the binding refresh onto it.
            await Task.WhenAll(Devices.Where(d => d.NewFirmware != null).Select(UpgradeAsync)).ConfigureAwait(false);
            CanShowCloseButton = true;
        }

        public Task HandleAsync(FirmwareUpgradeProgressMessage message)
        {
            // Messages for devices that have no row are ignored.
            var row = Devices.FirstOrDefault(d => Equals(d.Id, message.Device.Id));
            if (row != null)
            {
                row.UpgradeStage = message.Stage;
                row.Progress = message.Progress;
                // Only at StageNo -1 is the hint written, possibly with null when the message has
                // no exception; the per-row task reads HintMsg after the service returns to choose
                // whether to record the new version.
                if (message.StageNo == -1)
                {
                    row.HintMsg = message.Exception?.Message;
                }
            }

            return Task.CompletedTask;
        }

        public override void Dispose()
        {
            _messenger.Unregister(this);
            _cancellation.Cancel();
        }

        private async Task UpgradeAsync(FirmwareManagerDeviceModel row)
        {
            // First throws if the context has no device with the row's Id; the wizard maps its
            // rows from the same context's devices, so each row has a match there.
            var device = _context.Devices.First(d => Equals(d.Id, row.Id));
            await _upgradeService.UpgradeAsync(device, row.NewFirmware.Stream, _cancellation.Token).ConfigureAwait(false);

            // A failure has set the hint; otherwise the row shows the version it now runs.
            if (row.HintMsg == null)
            {
                // Example: a bootloader image with HintMsg still null sets CurrentBootloader to
                // its Version and leaves CurrentApplication unchanged; any other image updates
                // CurrentApplication instead.
                if (row.NewFirmware.IsBootloader)
                {
                    row.CurrentBootloader = row.NewFirmware.Version;
                }
                else
                {
                    row.CurrentApplication = row.NewFirmware.Version;
                }
            }
        }
    }
}
