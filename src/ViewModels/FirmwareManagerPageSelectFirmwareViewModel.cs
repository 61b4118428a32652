/*
 * Backs a firmware-manager page that reads each listed device's bootloader and application
 * versions in parallel and lets the user load a firmware file for them. Each row in Devices is
 * matched by Id to a device in the shared context, and a version read fills in either the row's
 * current versions or a hint message. When a file is loaded, the hint decides which rows get a
 * clone of it, so versions are read before a firmware is chosen. All reads share one cancellation
 * source, which CancelAsync and Dispose cancel, and the Next button is enabled once a firmware is
 * loaded.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixdalin.AMCIPConfig.Contracts;
using Ixdalin.AMCIPConfig.Contracts.Services;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.AMCIPConfig.Core.Properties;
using Ixdalin.AMCIPConfig.Core.Repositories;
using Ixdalin.AMCIPConfig.Core.Services;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    /// <summary>
    /// Second page of the firmware manager: shows the devices' current versions and lets the user
    /// choose the firmware file every answering device gets.
    /// </summary>
    internal sealed class FirmwareManagerPageSelectFirmwareViewModel : ViewModel, IFirmwareManagerPageViewModel
    {
        private readonly IFirmwareService _firmwareService;
        private readonly IDialogService _dialogService;
        private readonly ICredentialRepository _credentialRepository;
        private readonly IAppOptionRepository _optionRepository;
        private readonly ViewModelContext _context;
        /// <summary>
        /// This source is never reset, so after CancelAsync or Dispose every later read gets an
        /// already cancelled token.
        /// </summary>
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private Firmware _selectedFirmware;

        public FirmwareManagerPageSelectFirmwareViewModel(IFirmwareService firmwareService,
            IDialogService dialogService,
            ICredentialRepository credentialRepository,
            IAppOptionRepository optionRepository,
            ICommandFactory cmdFactory,
            ViewModelContext context,
            ObservableCollection<FirmwareManagerDeviceModel> devices)
        {
            // The factory is used only in the constructor, so it is checked but not stored.
            if (cmdFactory == null) throw new ArgumentNullException(nameof(cmdFactory));

            _firmwareService = firmwareService ?? throw new ArgumentNullException(nameof(firmwareService));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _credentialRepository = credentialRepository ?? throw new ArgumentNullException(nameof(credentialRepository));
            _optionRepository = optionRepository ?? throw new ArgumentNullException(nameof(optionRepository));
            _context = context ?? throw new ArgumentNullException(nameof(context));
            Devices = devices ?? throw new ArgumentNullException(nameof(devices));

            SelectFirmwareCommand = cmdFactory.CreateAsyncCommand(_ => SelectFirmwareAsync());
        }

        public ObservableCollection<FirmwareManagerDeviceModel> Devices { get; }

        public ICommand SelectFirmwareCommand { get; }

        public Firmware SelectedFirmware
        {
            get => _selectedFirmware;
            private set
            {
                // The Next button state is raised only when SetProperty reports that the value
                // changed.
                if (SetProperty(ref _selectedFirmware, value))
                {
                    RaisePropertyChanged(nameof(CanEnableNextButton));
                }
            }
        }

        public bool CanEnableNextButton => SelectedFirmware != null;

        /// <summary>
        /// Always false, so this page never shows a close button.
        /// </summary>
        public bool CanShowCloseButton => false;

        public Task CancelAsync()
        {
            // This only signals the token and returns at once; it does not wait for reads in
            // flight to stop.
            _cancellation.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reads every device's versions at the same time; a device that gives none gets a hint
        /// instead.
        /// </summary>
        public Task ReadVersionsAsync() => Task.WhenAll(Devices.Select(ReadVersionAsync));

        public override void Dispose()
        {
            _cancellation.Cancel();
            // The page owns the selected firmware and disposes it, while each row holds its own
            // clone.
            SelectedFirmware?.Dispose();
            (SelectFirmwareCommand as IDisposable)?.Dispose();
        }

        private async Task ReadVersionAsync(FirmwareManagerDeviceModel row)
        {
            // First throws if no context device has the row's Id, and this happens outside the
            // try, so the task faults and so does the WhenAll in ReadVersionsAsync.
            var device = _context.Devices.First(d => Equals(d.Id, row.Id));
            FirmwareVersion version = null;
            try
            {
                version = await _firmwareService.GetFirmwareVersionAsync(device, _cancellation.Token).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // A failed session is shown as a hint below, like a device that gives no version.
            }

            // Version is null both when the service returned none and when the call threw,
            // including on cancellation.
            if (version != null)
            {
                row.CurrentBootloader = version.Bootloader;
                row.CurrentApplication = version.Application;
                row.HintMsg = null;
                return;
            }

            var credential = await _credentialRepository.GetCredentialAsync(row.Id).ConfigureAwait(false);
            // For example, a device that requires a custom key with no stored credential gets the
            // password hint, and any other device gets the no-response hint.
            row.HintMsg = device.RequiresCustomKey && credential == null
                ? Resources.Hint_Msg_Device_Password_Protected
                : Resources.Hint_Msg_Device_Did_not_respond;
        }

        private async Task SelectFirmwareAsync()
        {
            var options = _optionRepository.Get();
            var file = await _dialogService.ShowFirmwareSelectionDialogAsync(options.FirmwareDirectory).ConfigureAwait(false);
            // A null or empty path means the dialog was cancelled, so neither the options nor the
            // selection change.
            if (string.IsNullOrEmpty(file))
            {
                return;
            }

            // The folder is saved before the file is loaded, so it is remembered even if the file
            // fails to load.
            options.FirmwareDirectory = Path.GetDirectoryName(Path.GetFullPath(file));
            await _optionRepository.UpdateAsync(options).ConfigureAwait(false);

            Firmware firmware;
            try
            {
                firmware = await _firmwareService.GetFirmwareFromFileAsync(file).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // On a load error the previous selection and the rows' firmware stay as they were.
                await _dialogService.ShowMessageBoxAsync(e.Message, Resources.Error_MsgBox_Title, MessageSeverity.Error).ConfigureAwait(false);
                return;
            }

            // The old firmware is disposed before it is replaced, and the setter then refreshes
            // the Next button.
            SelectedFirmware?.Dispose();
            SelectedFirmware = firmware;

            // Only devices that gave their versions (no hint) get the firmware, each its own copy,
            // since a row disposes its firmware.
            foreach (var row in Devices.Where(d => d.HintMsg == null))
            {
                row.NewFirmware = (Firmware)firmware.Clone();
            }
        }
    }
}
