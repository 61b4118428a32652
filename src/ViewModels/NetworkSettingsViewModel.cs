/*
 * Lets the user edit the network settings of the first device in the shared ViewModelContext and
 * write them back to it. The constructor maps that device, together with the validator provider,
 * into an editable NetworkSettingsDeviceModel exposed as Device. SaveCommand is enabled only while
 * the edited model has no errors and, mapped back to NetworkSettings, differs from the device's
 * current settings. Running it sends the new settings through IDeviceNetworkService and is
 * combined with the close command. A failed update is shown to the user in a message box and is
 * not passed on to the caller.
 */
using AutoMapper;

using Ixdalin.AMCIPConfig.Contracts;
using Ixdalin.AMCIPConfig.Contracts.Services;
using Ixdalin.AMCIPConfig.Core.Common;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.AMCIPConfig.Core.Properties;
using Ixdalin.AMCIPConfig.Core.Services;

using Microsoft.Extensions.Logging;

using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    internal sealed class NetworkSettingsViewModel : ViewModel, INetworkSettingsViewModel
    {
        private readonly ILogger<NetworkSettingsViewModel> _logger;
        private readonly IDeviceNetworkService _networkService;
        private readonly IDialogService _dialogService;
        private readonly ViewModelContext _context;
        private readonly IMapper _mapper;
        private bool _isBusy;

        public NetworkSettingsViewModel(
            ILogger<NetworkSettingsViewModel> logger,
            IMapper mapper,
            IValidatorProvider validatorProvider,
            IDeviceNetworkService networkService,
            IDialogService dialogService,
            ICloseCommand closeCommand,
            ICommandFactory cmdFactory,
            ViewModelContext context)
        {
            if (closeCommand == null)
            {
                throw new ArgumentNullException(nameof(closeCommand));
            }

            if (cmdFactory == null)
            {
                throw new ArgumentNullException(nameof(cmdFactory));
            }

            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _networkService = networkService ?? throw new ArgumentNullException(nameof(networkService));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _context = context ?? throw new ArgumentNullException(nameof(context));

            if (validatorProvider == null)
            {
                throw new ArgumentNullException(nameof(validatorProvider));
            }

            // Only Devices[0] is edited, so the context is expected to hold at least one device
            // when this view model is built.
            Device = _mapper.Map<NetworkSettingsDeviceModel>((validatorProvider, _context.Devices[0]));
            // The async save's canExecute is CanSaveChanges, and the factory's composite command
            // joins it with closeCommand, so one command both saves and closes.
            SaveCommand = cmdFactory.CreateCompositeCommand(
                cmdFactory.CreateAsyncCommand(_ => SaveChangesAsync(), _ => CanSaveChanges()),
                closeCommand
                );

            CloseCommand = closeCommand;
        }

        public NetworkSettingsDeviceModel Device { get; }

        public ICommand SaveCommand { get; }

        public ICommand CloseCommand { get; }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public override void Dispose()
        {
            // OfType drops any command that does not implement IDisposable, so only the disposable
            // ones are released.
            var commands = new[] { CloseCommand, SaveCommand };

            foreach (var disposableCommand in commands.OfType<IDisposable>())
            {
                disposableCommand.Dispose();
            }
        }

        /// <summary>
        /// Returns true only when there is something valid to save. Validation errors or an
        /// exception from the mapping both give false. Otherwise the mapped NetworkSettings must
        /// differ from the device's current value under object.Equals.
        /// </summary>
        private bool CanSaveChanges()
        {
            if (Device.HasErrors)
            {
                return false;
            }

            try
            {
                var newSettings = _mapper.Map<NetworkSettings>(Device);
                // The baseline is read from the context on every query, so it always reflects the
                // device's current stored settings.
                var originalSettings = _context.Devices[0].NetworkSettings;

                return !Equals(newSettings, originalSettings);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private async Task SaveChangesAsync()
        {
            // The busy handle is disposed when this block ends, whether the update succeeded or
            // failed.
            using (this.StartBusyIndication())
            {
                var device = _context.Devices[0];
                // Mapping happens before the timeout source is created, so only the network call
                // counts against the five seconds.
                var newSettings = _mapper.Map<NetworkSettings>(Device);

                // The update is given five seconds. If the service honours the token, the
                // cancellation reaches the catch below like any other failure.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));

                try
                {
                    await _networkService
                        .UpdateAsync(device, newSettings, cts.Token)
                        .ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // Every exception from the update ends here, including a timeout. The user
                    // sees the failed-update message, and the method then completes normally
                    // instead of throwing.
                    await _dialogService
                        .ShowMessageBoxAsync(
                            Resources.Error_MsgBox_FailedToUpdateDevice,
                            Resources.Error_MsgBox_Title
                        )
                        .ConfigureAwait(false);
                }
            }
        }
    }
}
