/*
 * View model for a dialog that sets or removes a custom key on one or more devices taken from the
 * shared context. Construction maps the context devices into row models, starts an unawaited pass
 * that marks rows whose stored credential is a custom key, and selects the first row. Change asks
 * the dialog service for a new key, validated for the kind of the first selected row, then enrolls
 * all selected devices in parallel, each with its own 5 second timeout, stores the credential and
 * updates the device record. Reset clears the key on each selected device, removes the stored
 * credential and resets the record. Commands are enabled by selection, device kind and the busy
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using Ixdalin.AMCIPConfig.Contracts;
using Ixdalin.AMCIPConfig.Core.Common;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.AMCIPConfig.Core.Repositories;
using Ixdalin.AMCIPConfig.Core.Services;
using Ixdalin.AMCIPConfig.Core.Validators;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    internal sealed class ChangeCustomKeyViewModel : ViewModel, IChangeCustomKeyViewModel
    {
        private readonly ICredentialRepository _credentialRepository;
        private readonly IDeviceRepository _deviceRepository;
        private readonly IEnrollCustomKeyService _enrollCustomKeyService;
        private readonly IValidatorProvider _validatorProvider;
        private readonly IDialogService _dialogService;
        private readonly ViewModelContext _context;

        private readonly IMapper _mapper;
        /// <summary>
        /// Applies to each device call on its own, not to the batch, so a batch of ten still waits
        /// at most about 5 seconds per device.
        /// </summary>
        private readonly TimeSpan _timeout;

        /// <summary>
        /// Backing field for IsBusy; both key commands are disabled while it is true.
        /// </summary>
        private bool _isBusy;

        public ChangeCustomKeyViewModel(IMapper mapper, IDialogService dialogService,
            ICredentialRepository credentialRepository, IDeviceRepository deviceRepository,
            IEnrollCustomKeyService enrollCustomKeyService, IValidatorProvider validatorProvider,
            ICloseCommand closeCommand, ICommandFactory cmdFactory, ViewModelContext context)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _credentialRepository = credentialRepository ?? throw new ArgumentNullException(nameof(credentialRepository));
            _deviceRepository = deviceRepository ?? throw new ArgumentNullException(nameof(deviceRepository));
            _enrollCustomKeyService = enrollCustomKeyService ?? throw new ArgumentNullException(nameof(enrollCustomKeyService));
            _validatorProvider = validatorProvider ?? throw new ArgumentNullException(nameof(validatorProvider));

            _context = context ?? throw new ArgumentNullException(nameof(context));

            _timeout = TimeSpan.FromSeconds(5);

            if (cmdFactory is null)
                throw new ArgumentNullException(nameof(cmdFactory));

            // Rows are built once from the context devices; later changes to the context do not
            // add or remove rows.
            this.Devices = new(_mapper.Map<IEnumerable<ChangeCustomKeyDeviceModel>>(_context.Devices));
            this.SelectedDevices = new();

            // Not awaited, so the HasCredential flags may still be changing after construction
            // returns, and the reset command may first appear disabled for a device that has a
            // stored key.
            this.InitializeAsync().FireAndForgetSafeAsync(false, null);

            this.CloseCommand = closeCommand ?? throw new ArgumentNullException(nameof(closeCommand));
            // Change is enabled only when at least one row is selected, all selected rows are of
            // the same kind (all legacy or none legacy), and no operation is running.
            this.ChangeCustomKeyCommand = cmdFactory.CreateAsyncCommand(_ => this.ChangeCustomKeyAsync(),
                _ => this.DevicesSelected && this.OnlyOneOfAKind && !this.IsBusy);

            // Reset needs every selected row to already hold a credential; a mixed selection keeps
            // it disabled.
            this.ResetCustomKeyCommand = cmdFactory.CreateAsyncCommand(_ => this.ResetCustomKeyAsync(),
                _ => this.DevicesSelected && this.HasCredential && !this.IsBusy);

            this.LoadedCommand = cmdFactory.CreateDelegateCommand(_ => { this.SelectFirstDevice(); }, null);

            // Selection is seeded here and again on load; a device already selected is not added
            // a second time.
            this.SelectFirstDevice();
        }

        public ObservableCollection<ChangeCustomKeyDeviceModel> Devices { get; }

        public ObservableCollection<ChangeCustomKeyDeviceModel> SelectedDevices { get; }

        public ICommand ChangeCustomKeyCommand { get; }

        public ICommand ResetCustomKeyCommand { get; }

        public ICommand CloseCommand { get; }

        public ICommand LoadedCommand { get; }

        /// <summary>
        /// True only for a mixed list: with three devices of which one is legacy it returns true,
        /// while zero or three legacy devices give false.
        /// </summary>
        public bool ShowLegacyColumn
        {
            get
            {
                int numberOfLegacyDevices =
                    this.Devices.Count(x => x.LegacyCommunication);

                return numberOfLegacyDevices > 0 && numberOfLegacyDevices < this.Devices.Count;
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        /// <summary>
        /// Only empties the two collections; the injected services are left untouched.
        /// </summary>
        public override void Dispose()
        {
            this.Devices?.Clear();
            this.SelectedDevices?.Clear();
        }

        /// <summary>
        /// Checks devices one after another; legacy rows are skipped, and a missing credential or
        /// one of another type leaves HasCredential unchanged.
        /// </summary>
        private async Task InitializeAsync()
        {
            foreach (ChangeCustomKeyDeviceModel device in this.Devices)
            {
                if (device.LegacyCommunication) continue;
                Credential existingCredential =
                    await _credentialRepository.GetCredentialAsync(device.Id);

                if (existingCredential?.CredentialType == CredentialType.CustomKey)
                {
                    device.HasCredential = true;
                }
            }
        }

        private async Task ChangeCustomKeyAsync()
        {
            using var tracker = this.StartBusyIndication();
            // The first selected row decides the key kind; the command's OnlyOneOfAKind gate means
            // the rest of the selection is of the same kind.
            SubjectType subjectType =
                this.SelectedDevices.Select(x => x.LegacyCommunication).First()
                    ? SubjectType.LegacyKey
                    : SubjectType.CustomKey;

            var validators = _validatorProvider.GetValidators(subjectType);
            var customKey = await _dialogService.ShowRequestNewCustomKeyDialogAsync(_context, validators)
                .ConfigureAwait(continueOnCapturedContext: false);

            // A null result from the dialog ends the operation with no device or stored credential
            // changed.
            if (customKey is null)
                return;

            var newCredentialType = subjectType == SubjectType.LegacyKey
                ? CredentialType.LegacyKey
                : CredentialType.CustomKey;

            // Each row gets its own Credential object built from the same key and type.
            foreach (ChangeCustomKeyDeviceModel device in this.SelectedDevices)
                device.Credential = new Credential(customKey, newCredentialType);

            // WhenAll lets every enrollment run to its end; if any one fails, the exception
            // surfaces after the others finish, and devices that succeeded keep their new key and
            // stored credential.
            await Task.WhenAll(this.SelectedDevices.Where(x => x.Credential is not null)
                .Select(EnrollCustomKeyAsync)).ConfigureAwait(false);

            // This runs only when no enrollment threw, and then marks every selected device.
            foreach (ChangeCustomKeyDeviceModel device in this.SelectedDevices)
                device.HasCredential = true;
        }

        /// <summary>
        /// Resets run in parallel; HasCredential is cleared on the selection only when no reset
        /// threw.
        /// </summary>
        private async Task ResetCustomKeyAsync()
        {
            using var tracker = this.StartBusyIndication();
            await Task.WhenAll(this.SelectedDevices.Select(ResetCustomKeyAsync)).ConfigureAwait(false);

            foreach (ChangeCustomKeyDeviceModel device in this.SelectedDevices)
                device.HasCredential = false;
        }

        /// <summary>
        /// Order matters: the device is cleared first, then the stored credential, then the device
        /// record, and a failure stops the later steps for that device.
        /// </summary>
        private async Task ResetCustomKeyAsync(ChangeCustomKeyDeviceModel vmDevice)
        {
            Device device = this._context.Devices.First(x => Equals(x.Id, vmDevice.Id));
            // Cleared before the device call, so the row loses its credential even when the reset
            // then fails.
            vmDevice.Credential = null;
            // The timeout token is passed only to the device call; the repository steps that
            // follow are not bounded by it.
            using var cts = new CancellationTokenSource(_timeout);
            await _enrollCustomKeyService.ResetCustomKeyAsync(device, cts.Token)
                .ConfigureAwait(continueOnCapturedContext: false);

            await _credentialRepository.RemoveCredentialAsync(vmDevice.Id).ConfigureAwait(false);

            await ResetDeviceAsync(vmDevice).ConfigureAwait(false);

            vmDevice.WasReset = true;
        }

        private async Task EnrollCustomKeyAsync(ChangeCustomKeyDeviceModel vmDevice)
        {
            // First throws if the context has no device with this row's Id.
            Device device = this._context.Devices.First(x => Equals(x.Id, vmDevice.Id));
            using var cts = new CancellationTokenSource(_timeout);
            await _enrollCustomKeyService.EnrollCustomKeyAsync(device, vmDevice.Credential!, cts.Token)
                .ConfigureAwait(continueOnCapturedContext: false);

            // The credential is stored only after the device accepted it, so a device failure
            // leaves the repository unchanged.
            await _credentialRepository.AddCredentialAsync(vmDevice.Id, vmDevice.Credential!)
                .ConfigureAwait(false);

            await UpdateDeviceAsync(vmDevice).ConfigureAwait(false);
        }

        /// <summary>
        /// Reloads the device from the repository before changing it, so the update applies to the
        /// stored copy rather than the context instance.
        /// </summary>
        private async Task UpdateDeviceAsync(ChangeCustomKeyDeviceModel vmDevice)
        {
            Device device = await _deviceRepository.QueryAsync(vmDevice.Id)
                .ConfigureAwait(false);

            // Devices without the DTLS flag keep the key as a legacy password; DTLS devices are
            // only marked as needing a custom key.
            if ((device.Capabilities & DeviceCapabilities.DTLS) == 0)
            {
                device.UpdateLegacyPassword(vmDevice.Credential?.UserCredential);
                await _deviceRepository.UpdateAsync(new[] { device })
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            else
            {
                device.EnforceRequiresCustomKey();
                await _deviceRepository.UpdateAsync(new[] { device })
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        private async Task ResetDeviceAsync(ChangeCustomKeyDeviceModel vmDevice)
        {
            Device device = await _deviceRepository.QueryAsync(vmDevice.Id).ConfigureAwait(false);
            device.ResetKey();
            await _deviceRepository.UpdateAsync(new[] { device })
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Adds the first row only if it is not already selected, which keeps repeated calls from
        /// the constructor and the loaded command from duplicating it.
        /// </summary>
        private void SelectFirstDevice()
        {
            if (this.Devices.Count > 0 && !this.SelectedDevices.Contains(this.Devices.First()))
                this.SelectedDevices.Add(this.Devices.First());
        }

        private bool DevicesSelected => this.SelectedDevices.Count > 0;
        private bool UnchangedDevices => this.SelectedDevices.All(x => !x.WasChanged);
        /// <summary>
        /// All returns true on an empty selection, so this holds with nothing selected;
        /// DevicesSelected is what blocks that case in the command gate.
        /// </summary>
        private bool OnlyOneOfAKind => this.OnlySmartSecDevices || this.OnlyLegacyDevices;
        private bool OnlyLegacyDevices => this.SelectedDevices.All(x => x.LegacyCommunication);
        private bool OnlySmartSecDevices => this.SelectedDevices.All(x => x.LegacyCommunication == false);
        private bool HasCredential => this.SelectedDevices.All(x => x.HasCredential);
    }
}
