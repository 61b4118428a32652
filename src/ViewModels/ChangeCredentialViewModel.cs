/*
 * Manages setting or clearing the shared key on a set of devices taken from the view model
 * context. The constructor maps the context devices into observable row models and starts a
 * background pass that marks non-legacy devices whose stored credential is a custom key. When the
 * view loads, every row is selected. The change command asks for a new key through a dialog, then
 * runs one concurrent task per selected device; each task pushes the key to the device with a
 * timeout, stores it in the credential repository and updates the device record. The reset command
 * runs the mirror sequence. A failure on one device shows a message for that device without
 * stopping the others.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using Ixdalin.AMCIPConfig.Contracts;
using Ixdalin.AMCIPConfig.Contracts.Services;
using Ixdalin.AMCIPConfig.Core.Common;
using Ixdalin.AMCIPConfig.Core.Configurations;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.AMCIPConfig.Core.Repositories;
using Ixdalin.AMCIPConfig.Core.Services;
using Ixdalin.AMCIPConfig.Core.Validators;
using Microsoft.Extensions.Options;
using static Ixdalin.AMCIPConfig.Contracts.Services.MessageSeverity;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    internal sealed class ChangeCredentialViewModel : ViewModel, IChangeCredentialViewModel, IBusyIndication
    {
        #region Fields

        private readonly ICredentialRepository _credentialRepository;
        private readonly IDeviceRepository _deviceRepository;
        private readonly IChangeCredentialService _changeCredentialService;
        private readonly IValidatorProvider _validatorProvider;
        private readonly IDialogService _dialogService;
        private readonly ViewModelContext _context;
        private readonly IOptions<AppOptions> _options;
        private readonly IMapper _mapper;

        private bool _isBusy;

        #endregion Fields

        #region Construction

        public ChangeCredentialViewModel(IMapper mapper,
            IDialogService dialogService,
            ICredentialRepository credentialRepository,
            IDeviceRepository deviceRepository,
            IChangeCredentialService changeCredentialService,
            IValidatorProvider validatorProvider,
            ICloseCommand closeCommand,
            ICommandFactory cmdFactory,
            IOptions<AppOptions> options,
            ViewModelContext context)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _credentialRepository = credentialRepository ?? throw new ArgumentNullException(nameof(credentialRepository));
            _deviceRepository = deviceRepository ?? throw new ArgumentNullException(nameof(deviceRepository));
            _changeCredentialService = changeCredentialService ?? throw new ArgumentNullException(nameof(changeCredentialService));
            _validatorProvider = validatorProvider ?? throw new ArgumentNullException(nameof(validatorProvider));
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _options = options ?? throw new ArgumentNullException(nameof(options));

            if (cmdFactory is null)
            {
                throw new ArgumentNullException(nameof(cmdFactory));
            }

            // The row models are independent copies produced by the mapper, so per-device work
            // looks up the matching context device again by Id.
            Devices = new ObservableCollection<ChangeCustomKeyDeviceModel>(_mapper.Map<IEnumerable<ChangeCustomKeyDeviceModel>>(_context.Devices));
            SelectedDevices = new ObservableCollection<ChangeCustomKeyDeviceModel>();

            // Not awaited, so HasCredential flags may turn true after the view is already showing
            // the rows.
            InitializeAsync().FireAndForgetSafeAsync();

            CloseCommand = closeCommand ?? throw new ArgumentNullException(nameof(closeCommand));
            // Enabled only when at least one device is selected, all selected devices are either
            // legacy or non-legacy, and no operation is running.
            ChangeCustomKeyCommand = cmdFactory.CreateAsyncCommand(_ => ChangeCredentialAsync(),
                _ => DevicesSelected && OnlyOneOfAKind && !IsBusy);
            // Enabled only when every selected device is known to hold a credential.
            ResetCustomKeyCommand = cmdFactory.CreateAsyncCommand(_ => ClearCredentialAsync(),
                _ => DevicesSelected && HasCredential && !IsBusy);
            // On load, SelectAllDevices adds every row without checking for existing entries, so
            // the selection starts as the full list.
            LoadedCommand = cmdFactory.CreateDelegateCommand(_ => SelectAllDevices());
        }

        #endregion Construction

        #region Properties
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public ObservableCollection<ChangeCustomKeyDeviceModel> Devices { get; }
        public ObservableCollection<ChangeCustomKeyDeviceModel> SelectedDevices { get; }
        public ICommand ChangeCustomKeyCommand { get; }
        public ICommand ResetCustomKeyCommand { get; }
        public ICommand CloseCommand { get; }
        public ICommand LoadedCommand { get; }

        /// <summary>
        /// The column is shown only for a mixed list. For example, 1 legacy device out of 3 gives
        /// true, while 0 or 3 out of 3 gives false.
        /// </summary>
        public bool ShowLegacyColumn
        {
            get
            {
                int legacyCount = Devices.Count(x => x.LegacyCommunication);
                return legacyCount > 0 && legacyCount < Devices.Count;
            }
        }
        #endregion Properties

        #region Disposable

        /// <summary>
        /// Both collections are emptied, and each command that implements IDisposable is disposed.
        /// </summary>
        public override void Dispose()
        {
            Devices?.Clear();
            SelectedDevices?.Clear();
            foreach (object command in new object[] { ChangeCustomKeyCommand, ResetCustomKeyCommand, CloseCommand, LoadedCommand })
            {
                if (command is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
        }

        #endregion Disposable

        #region Private Methods

        /// <summary>
        /// Legacy devices are skipped, and a flag is only ever set to true here, never cleared.
        /// </summary>
        private async Task InitializeAsync()
        {
            foreach (ChangeCustomKeyDeviceModel device in Devices)
            {
                if (device.LegacyCommunication == false)
                {
                    Credential credential = await _credentialRepository.GetCredentialAsync(device.Id);
                    if (credential?.CredentialType == CredentialType.CustomKey)
                    {
                        device.HasCredential = true;
                    }
                }
            }
        }

        /// <summary>
        /// The busy scope wraps the whole operation, including the key dialog, so both commands
        /// stay disabled until every device task has finished.
        /// </summary>
        private async Task ChangeCredentialAsync()
        {
            using (this.StartBusyIndication())
            {
                var viewModelContext = new ViewModelContext(_context.Devices.Where(d => SelectedDevices.Any(sd => Equals(sd.Id, d.Id))));
                // The first selected device decides the key kind. This is sound because the
                // command's OnlyOneOfAKind guard ensures all selected devices share the same
                // LegacyCommunication value.
                SubjectType subjectType = SelectedDevices.Select(x => x.LegacyCommunication).First() ? SubjectType.LegacyKey : SubjectType.CustomKey;

                IReadOnlyCollection<IInputValidator> validators = _validatorProvider.GetValidators(subjectType);

                // The dialog receives only the selected devices and the validators for the chosen
                // key kind.
                SecureString customKey = await _dialogService.ShowRequestNewCustomKeyDialogAsync(viewModelContext, validators).ConfigureAwait(false);

                // A null key means no key was supplied, so nothing is changed on any device.
                if (customKey == null)
                {
                    return;
                }

                CredentialType type = subjectType == SubjectType.LegacyKey ? CredentialType.LegacyKey : CredentialType.CustomKey;

                foreach (ChangeCustomKeyDeviceModel vmDevice in SelectedDevices)
                {
                    // Each device gets its own Credential object, but all of them wrap the same
                    // SecureString.
                    vmDevice.Credential = new Credential(customKey, type);
                }

                // The device updates run concurrently, and errors are handled inside each
                // per-device task.
                await Task.WhenAll(SelectedDevices
                    .Where(x => x.Credential != null)
                    .Select((ChangeCustomKeyDeviceModel d) => ChangeCredentialAsync(d))).ConfigureAwait(false);
            }
        }

        private async Task ClearCredentialAsync()
        {
            using (this.StartBusyIndication())
            {
                // Every selected device is cleared concurrently, each with its own timeout.
                await Task.WhenAll(SelectedDevices.Select((ChangeCustomKeyDeviceModel d) => ClearCredentialAsync(d))).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The steps run in order: clear on the device, remove the stored credential, then reset
        /// the device record. If one step throws, the later steps are skipped and a message names
        /// the device.
        /// </summary>
        private async Task ClearCredentialAsync(ChangeCustomKeyDeviceModel vmDevice)
        {
            Models.Device device = _context.Devices.First(x => Equals(x.Id, vmDevice.Id));

            // The row's credential is dropped before the attempt, so it stays null even if
            // clearing fails.
            vmDevice.Credential = null;

            // ChangeCredentialTimeout is in seconds and bounds only the device call; a value of 30
            // cancels the token after 30 seconds.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(_options.Value.ChangeCredentialTimeout));
            try
            {
                await _changeCredentialService.ClearCredentialAsync(device, cts.Token).ConfigureAwait(false);

                await _credentialRepository.RemoveCredentialAsync(vmDevice.Id).ConfigureAwait(false);

                await ResetDeviceAsync(vmDevice).ConfigureAwait(false);

                // The row flags change only after all three steps have succeeded.
                vmDevice.WasReset = true;
                vmDevice.HasCredential = false;
            }
            catch (Exception)
            {
                await _dialogService.ShowMessageBoxAsync(string.Format(Properties.Resources.Error_MsgBox_FailedClearCredential, vmDevice.Name),
                    Properties.Resources.Error_MsgBox_Title, Error).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// This follows the same pattern as clearing: the device call runs under the timeout, then
        /// the credential is stored and the record updated. HasCredential is set only when all of
        /// these succeed.
        /// </summary>
        private async Task ChangeCredentialAsync(ChangeCustomKeyDeviceModel vmDevice)
        {
            Models.Device device = _context.Devices.First(x => Equals(x.Id, vmDevice.Id));

            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(_options.Value.ChangeCredentialTimeout));
            try
            {
                await _changeCredentialService.ChangeCredentialAsync(device, vmDevice.Credential, cts.Token).ConfigureAwait(false);

                await _credentialRepository.AddCredentialAsync(vmDevice.Id, vmDevice.Credential).ConfigureAwait(false);

                await UpdateDeviceAsync(vmDevice).ConfigureAwait(false);

                vmDevice.HasCredential = true;
            }
            catch (Exception)
            {
                await _dialogService.ShowMessageBoxAsync(string.Format(Properties.Resources.Error_MsgBox_ChangeCredential, vmDevice.Name),
                    Properties.Resources.Error_MsgBox_Title, Error).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The record is re-read from the repository rather than taken from the context, so the
        /// update applies to the stored copy.
        /// </summary>
        private async Task UpdateDeviceAsync(ChangeCustomKeyDeviceModel vmDevice)
        {
            Models.Device device = await _deviceRepository.QueryAsync(vmDevice.Id).ConfigureAwait(false);
            // Devices without the DTLS capability flag keep the user credential as their legacy
            // password. Devices with the flag are instead marked through EnforceRequiresCustomKey.
            if (device.Capabilities.HasFlag(DeviceCapabilities.DTLS) == false)
            {
                device.UpdateLegacyPassword(vmDevice.Credential?.UserCredential);
                await _deviceRepository.UpdateAsync(new[] { device }).ConfigureAwait(false);
            }
            else
            {
                device.EnforceRequiresCustomKey();
                await _deviceRepository.UpdateAsync(new[] { device }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The record is re-read, its key is reset, and it is written back as a one-element batch.
        /// </summary>
        private async Task ResetDeviceAsync(ChangeCustomKeyDeviceModel vmDevice)
        {
            Models.Device device = await _deviceRepository.QueryAsync(vmDevice.Id).ConfigureAwait(false);
            device.ResetKey();
            await _deviceRepository.UpdateAsync(new[] { device }).ConfigureAwait(false);
        }

        private void SelectAllDevices()
        {
            foreach (ChangeCustomKeyDeviceModel vmDevice in Devices)
            {
                SelectedDevices.Add(vmDevice);
            }
        }

        private bool DevicesSelected => SelectedDevices.Count > 0;

        private bool UnchangedDevices => SelectedDevices.All(x => !x.WasChanged);

        /// <summary>
        /// True for a selection of only legacy or only non-legacy devices. An empty selection
        /// satisfies both, but the DevicesSelected check in the command excludes it.
        /// </summary>
        private bool OnlyOneOfAKind => OnlySmartSecDevices || OnlyLegacyDevices;

        private bool OnlyLegacyDevices => SelectedDevices.All(x => x.LegacyCommunication);

        private bool OnlySmartSecDevices => SelectedDevices.All(x => !x.LegacyCommunication);

        /// <summary>
        /// Every selected row must have HasCredential set, which for non-legacy devices may depend
        /// on InitializeAsync having already finished.
        /// </summary>
        private bool HasCredential => SelectedDevices.All(x => x.HasCredential);

        #endregion Private Methods
    }
}
