namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Security;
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

    /// <summary>
    /// ViewModel of credential manager
    /// </summary>
    internal sealed class CredentialManagerViewModel : ViewModel, ICredentialManagerViewModel, IBusyIndication
    {
        #region Fields

        private readonly IDialogService _dialogService;

        private readonly IMapper _mapper;

        private readonly IValidatorProvider _validatorProvider;

        private readonly ICredentialRepository _credentialRepository;

        private readonly ViewModelContext _context;

        private readonly Task _mergeCredentialsTask;

        private bool _isBusy;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CredentialManagerViewModel"/> class.
        /// </summary>
        /// <param name="errorHandler">Error Handler</param>
        /// <param name="mapper">AutoMapper</param>
        /// <param name="dialogService">Dialog service</param>
        /// <param name="credentialRepository">Credential Repository</param>
        /// <param name="closeCommand">Close Command</param>
        /// <param name="cmdFactory">Command factory</param>
        /// <param name="validatorProvider">Validator Provider</param>
        /// <param name="context">View model context</param>
        public CredentialManagerViewModel(
                    IErrorHandler errorHandler,
                    IMapper mapper,
                    IDialogService dialogService,
                    ICredentialRepository credentialRepository,
                    ICloseCommand closeCommand,
                    ICommandFactory cmdFactory,
                    IValidatorProvider validatorProvider,
                    ViewModelContext context)
        {
            if (errorHandler == null)
            {
                throw new ArgumentNullException(nameof(errorHandler));
            }

            if (cmdFactory == null)
            {
                throw new ArgumentNullException(nameof(cmdFactory));
            }

            this._mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));

            this._dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

            this._credentialRepository = credentialRepository ?? throw new ArgumentNullException(nameof(credentialRepository));

            this._context = context ?? throw new ArgumentNullException(nameof(context));

            this._validatorProvider = validatorProvider ?? throw new ArgumentNullException(nameof(validatorProvider));

            // The list starts from the devices in the context, mapped one by one, so each row's Id
            // matches a device in the context. ChildViewModelContext relies on this when it
            // matches selected rows back to context devices by Id.
            this.Devices = new ObservableCollection<CredentialManagerDeviceModel>(this._mapper.Map<IEnumerable<CredentialManagerDeviceModel>>(this._context.Devices));

            // Adding or removing rows can change OnlyLegacyDevicesShown, so it is raised again on
            // every collection change. The handler is removed in Dispose.
            this.Devices.CollectionChanged += this.OnCollectionChanged;

            this.SelectedDevices = new ObservableCollection<CredentialManagerDeviceModel>();

            // Stored credentials load in the background, one device at a time, after the
            // constructor returns. Until the load ends, Credential can still be null on devices
            // that do have a stored key. Faults go to errorHandler instead of being thrown here.
            this._mergeCredentialsTask = this.MergeCredentialsAsync();
            this._mergeCredentialsTask.FireAndForgetSafeAsync(false, errorHandler);

            // With only legacy devices selected, the entered value is stored as a LegacyKey
            // credential; any other selection stores it as a CustomKey. The command cannot run while the
            // request dialog is already open, so only one dialog is shown at a time.
            this.ProvideKeyCommand = cmdFactory.CreateAsyncCommand(
                _ => this.AssignCredentialAsync(this.OnlyLegacyDevices ? CredentialType.LegacyKey : CredentialType.CustomKey, () => this._dialogService.ShowRequestCredentialDialogAsync(this.ChildViewModelContext, this.GetValidators(SubjectType.CustomKey))),
                _ => this.CanCustomKeyRequested && !this._dialogService.IsRequestCredentialDialogShown);

            this.ProvideDisplayKeyCommand = cmdFactory.CreateAsyncCommand(
                    _ => this.AssignCredentialAsync(CredentialType.DisplayKey, () => this._dialogService.ShowRequestDisplayKeyDialogAsync(this.ChildViewModelContext, this.GetValidators(SubjectType.DisplayKey))),
                    _ => this.CanDisplayKeyRequested && !this._dialogService.IsRequestDisplayKeyDialogShown);

            this.UseFixedKeyCommand = cmdFactory.CreateAsyncCommand(
                    _ => this.UseFixedKeyAsync(),
                    _ => this.CanFixedKeyRequested);

            this.RemoveCachedKeyCommand = cmdFactory.CreateAsyncCommand(
                _ => this.RemoveCredentialsAsync(),
                _ => this.DevicesSelected && this.HavingCredential);

            // The save runs first and the close command second. Closing saves every device,
            // including ones not selected.
            this.CloseCommand = cmdFactory.CreateCompositeCommand(
                cmdFactory.CreateAsyncCommand(_ => this.SaveChangesAsync()),
                closeCommand ?? throw new ArgumentNullException(nameof(closeCommand)));

            this.LoadedCommand = cmdFactory.CreateDelegateCommand(
              _ =>
              {
                  // The selection starts with every device, so the key commands apply to all rows
                  // until the user narrows it.
                  this.SelectAllDevices();
              }, null);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets list of devices
        /// </summary>
        public ObservableCollection<CredentialManagerDeviceModel> Devices { get; }

        /// <summary>
        /// Gets list of selected devices
        /// </summary>
        public ObservableCollection<CredentialManagerDeviceModel> SelectedDevices { get; }

        /// <summary>
        /// Gets the command executed when the view model is loaded.
        /// </summary>
        public ICommand LoadedCommand { get; }

        /// <summary>
        /// Gets provide new key command.
        /// </summary>
        public ICommand ProvideKeyCommand { get; }

        /// <summary>
        /// Gets Provide display command.
        /// </summary>
        public ICommand ProvideDisplayKeyCommand { get; }

        /// <summary>
        /// Gets Use fixed key command.
        /// </summary>
        public ICommand UseFixedKeyCommand { get; }

        /// <summary>
        /// Gets Remove cached key command.
        /// </summary>
        public ICommand RemoveCachedKeyCommand { get; }

        /// <summary>
        /// Gets Close Command
        /// </summary>
        public ICommand CloseCommand { get; }

        /// <summary>
        /// Gets a value indicating whether is legacy column should be shown.
        /// </summary>
        public bool ShowLegacyColumn
        {
            get
            {
                // The column is shown only for a mixed list. For example, 2 legacy devices out of
                // 5 gives true; 0 of 5 or 5 of 5 gives false.
                var legacyCount = this.Devices.Count(x => x.LegacyCommunication);
                return legacyCount > 0 && legacyCount < this.Devices.Count;
            }
        }

        /// <summary>
        /// Gets a value indicating whether only legacy devices shown.
        /// </summary>
        public bool OnlyLegacyDevicesShown => this.Devices.All(x => x.LegacyCommunication);

        #endregion

        /// <summary>
        /// Gets a value indicating whether this instance is busy.
        /// </summary>
        public bool IsBusy
        {
            get => this._isBusy;

            set => this.SetProperty(ref this._isBusy, value);
        }

        #region Public Methods and Operators

        /// <summary>
        /// Clean the view model
        /// </summary>
        public override void Dispose()
        {
            // The handler is removed before the list is cleared, so clearing does not raise a
            // change notification during disposal.
            this.Devices.CollectionChanged -= this.OnCollectionChanged;

            this.Devices?.Clear();

            this.SelectedDevices?.Clear();

            foreach (var cmd in new[] { this.ProvideKeyCommand, this.ProvideDisplayKeyCommand, this.UseFixedKeyCommand, this.RemoveCachedKeyCommand, this.LoadedCommand, this.CloseCommand })
            {
                (cmd as IDisposable)?.Dispose();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Raises properties for the collection changed event.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="eventArgs">Event arguments</param>
        private void OnCollectionChanged(object sender, EventArgs eventArgs) => this.RaisePropertyChanged(nameof(this.OnlyLegacyDevicesShown));

        /// <summary>
        /// Removes credentials
        /// </summary>
        private Task RemoveCredentialsAsync()
        {
            using (this.StartBusyIndication())
            {
                foreach (var device in this.SelectedDevices)
                {
                    // Null marks the device for removal; the repository is only changed when
                    // SaveChangesAsync runs.
                    device.Credential = null;
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Assigns credential to SelectedDevices
        /// </summary>
        /// <param name="credentialType">Credential type</param>
        /// <param name="func">Function used to get credentials</param>
        private async Task AssignCredentialAsync(CredentialType credentialType, Func<Task<SecureString>> func)
        {
            // A null result means the dialog was cancelled, and no device is changed.
            var keyOrPassword = await func().ConfigureAwait(false);

            if (keyOrPassword == null)
            {
                return;
            }

            using (this.StartBusyIndication())
            {
                foreach (var device in this.SelectedDevices)
                {
                    // Each selected device gets its own Credential object, but all of them are
                    // built from the same SecureString instance.
                    device.Credential = new Credential(keyOrPassword, credentialType);
                }
            }
        }

        /// <summary>
        /// Saves devices credentials
        /// </summary>
        private async Task SaveChangesAsync()
        {
            using (this.StartBusyIndication())
            {
                // The background load is awaited first, so a device whose stored credential was
                // not yet loaded is not taken for a cleared one.
                await this._mergeCredentialsTask.ConfigureAwait(false);

                // Every device is written on save. A device with a credential is added to the
                // repository; a device without one is removed, so cleared devices lose their
                // stored key. The calls run at the same time, and if any of them fails, WhenAll
                // fails.
                await Task.WhenAll(this.Devices.Select(d => d.Credential != null ? this._credentialRepository.AddCredentialAsync(d.Id, d.Credential) : this._credentialRepository.RemoveCredentialAsync(d.Id))).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Merges credentials from credential repository
        /// </summary>
        private async Task MergeCredentialsAsync()
        {
            foreach (var device in this.Devices)
            {
                // The value from the repository replaces the device's credential even when it is
                // null. A device with nothing stored therefore ends up with no credential. A
                // credential the user assigned while the value was loading is kept.
                var credential = device.Credential;
                var storedCredential = await this._credentialRepository.GetCredentialAsync(device.Id).ConfigureAwait(false);
                if (device.Credential == credential)
                {
                    device.Credential = storedCredential;
                }
            }
        }

        /// <summary>
        /// Used to create a fixed key
        /// </summary>
        private Task UseFixedKeyAsync()
        {
            using (this.StartBusyIndication())
            {
                foreach (var device in this.SelectedDevices)
                {
                    // The parameterless Credential marks the fixed key; nothing is requested from
                    // the user.
                    device.Credential = new Credential();
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets specific validator
        /// </summary>
        /// <param name="subjectType">Subject Type</param>
        /// <returns>List of validators</returns>
        private IEnumerable<IInputValidator> GetValidators(SubjectType subjectType)
        {
            if (subjectType == SubjectType.CustomKey)
            {
                // A custom key request is validated by the legacy rules only when every selected
                // device is legacy; otherwise the SmartSec rules apply.
                subjectType = this.SelectedDevices.All(x => x.LegacyCommunication) ? SubjectType.LegacyKey : SubjectType.CustomKey;
            }

            return this._validatorProvider.GetValidators(subjectType);
        }

        /// <summary>
        /// Gets new child view model context
        /// </summary>
        private ViewModelContext ChildViewModelContext => new ViewModelContext(this._context.Devices.Where(x => this.SelectedDevices.Any(y => y.Id == x.Id)));

        /// <summary>
        /// Adds all devices to SelectedDevices collection
        /// </summary>
        private void SelectAllDevices()
        {
            foreach (var device in this.Devices)
            {
                this.SelectedDevices.Add(device);
            }
        }

        private bool SingleDeviceSelected => this.SelectedDevices.Count == 1;

        private bool DevicesSelected => this.SelectedDevices.Count > 0;

        private bool OnlyLegacyDevices => this.SelectedDevices.All(x => x.LegacyCommunication);

        private bool OnlySmartSecDevices => this.SelectedDevices.All(x => !x.LegacyCommunication);

        /// <summary>
        /// All() on an empty selection returns true. Commands that use this also check the
        /// selection count.
        /// </summary>
        private bool HavingCredential => this.SelectedDevices.All(x => x.Credential != null);

        private bool HavingNoCredential => this.SelectedDevices.All(x => x.Credential == null);

        /// <summary>
        /// Gets a value indicating whether custom key could be provide
        /// </summary>
        private bool CanCustomKeyRequested => this.DevicesSelected && this.HavingNoCredential &&
            ((this.OnlySmartSecDevices && this.SelectedDevices.All(x => x.RequiresCustomKey)) || this.OnlyLegacyDevices);

        /// <summary>
        /// Gets a value indicating whether display key could be provided.
        /// </summary>
        private bool CanDisplayKeyRequested => this.SingleDeviceSelected && this.OnlySmartSecDevices && !this.SelectedDevices.Any(x => x.RequiresCustomKey) && this.HavingNoCredential;

        /// <summary>
        /// Gets a value indicating whether fixed key could be provider.
        /// </summary>
        private bool CanFixedKeyRequested => this.DevicesSelected && this.OnlySmartSecDevices && !this.SelectedDevices.Any(x => x.RequiresCustomKey) && this.HavingNoCredential;

        #endregion
    }
}
