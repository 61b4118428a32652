/*
 * Keeps the main window's device rows in step with messages from the messenger and opens every
 * dialog through commands. Rows are built when devices are added: mapped from the device, given a
 * report command, the validation issues and a credential flag, and then added on the UI thread in
 * one batch. Change and issue messages refresh the rows matching by Id, and invalidation clears
 * the selection and all rows. StatusLine, IssuesNote and IssuesToolTip are computed on each read
 * and re-raised together whenever rows or selection change. The dialog commands build their
 * context from the repository's current devices for the selected Ids, and Dispose unregisters the
 * handlers and releases the commands.
 */
namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using AutoMapper;
    using Ixdalin.AMCIPConfig.Contracts;
    using Ixdalin.AMCIPConfig.Core.Common;
    using Ixdalin.AMCIPConfig.Core.Extensions;
    using Ixdalin.AMCIPConfig.Core.Messages;
    using Ixdalin.AMCIPConfig.Core.Models;
    using Ixdalin.AMCIPConfig.Core.Properties;
    using Ixdalin.AMCIPConfig.Core.Repositories;
    using Ixdalin.AMCIPConfig.Core.Services;

    /// <summary>
    /// View model of the main window: the list of devices, kept in step with the device repository
    /// through the messenger, and the commands that open every dialog.
    /// </summary>
    internal sealed class MainWindowViewModel : ViewModel, IMainWindowViewModel, IBusyIndication,
        IMessageHandler<DevicesAddedMessage>,
        IMessageHandler<DevicesChangedMessage>,
        IMessageHandler<InvalidateDevicesMessage>,
        IMessageHandler<DeviceIssuesChangedMessage>,
        IMessageHandler<DiscoveryProgressMessage>,
        IMessageHandler<CredentialChangedMessage>,
        IMessageHandler<DevicesRequiresRescanMessage>
    {
        #region Fields

        /// <summary>
        /// Used to create rows, to map changed devices onto existing rows, and to turn a context
        /// into a plugin context.
        /// </summary>
        private readonly IMapper _mapper;
        private readonly IMessenger _messenger;
        private readonly IDialogService _dialogService;
        private readonly IDeviceRepository _deviceRepository;
        private readonly ICredentialRepository _credentialRepository;
        private readonly IDeviceValidationService _deviceValidationService;
        private readonly IDeviceDiscoveryService _deviceDiscoveryService;
        private readonly IDevicesImporterExporterService _importerExporterService;
        private readonly IResourceAccessService _resourceAccessService;
        private readonly IAppOptionRepository _optionRepository;
        private readonly IWpfContext _wpfContext;
        /// <summary>
        /// Kept beyond the constructor because each row gets its report command when its device is
        /// added.
        /// </summary>
        private readonly ICommandFactory _cmdFactory;

        /// <summary>
        /// While true, Scan, Add device, Import and Export cannot execute.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Fed only by DiscoveryProgressMessage, on the UI thread.
        /// </summary>
        private int _discoveryProgress;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindowViewModel"/> class.
        /// </summary>
        public MainWindowViewModel(
            IMapper mapper,
            IMessenger messenger,
            IDialogService dialogService,
            IDeviceRepository deviceRepository,
            ICredentialRepository credentialRepository,
            IDeviceValidationService deviceValidationService,
            IDeviceDiscoveryService deviceDiscoveryService,
            IDevicesImporterExporterService importerExporterService,
            IResourceAccessService resourceAccessService,
            IAppOptionRepository optionRepository,
            IWpfContext wpfContext,
            ICommandFactory cmdFactory,
            IEnumerable<IPlugin> plugins)
        {
            // Checked before any field is set because the plugin buttons are built from it further
            // down.
            if (plugins == null)
            {
                throw new ArgumentNullException(nameof(plugins));
            }

            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _deviceRepository = deviceRepository ?? throw new ArgumentNullException(nameof(deviceRepository));
            _credentialRepository = credentialRepository ?? throw new ArgumentNullException(nameof(credentialRepository));
            _deviceValidationService = deviceValidationService ?? throw new ArgumentNullException(nameof(deviceValidationService));
            _deviceDiscoveryService = deviceDiscoveryService ?? throw new ArgumentNullException(nameof(deviceDiscoveryService));
            _importerExporterService = importerExporterService ?? throw new ArgumentNullException(nameof(importerExporterService));
            _resourceAccessService = resourceAccessService ?? throw new ArgumentNullException(nameof(resourceAccessService));
            _optionRepository = optionRepository ?? throw new ArgumentNullException(nameof(optionRepository));
            _wpfContext = wpfContext ?? throw new ArgumentNullException(nameof(wpfContext));
            _cmdFactory = cmdFactory ?? throw new ArgumentNullException(nameof(cmdFactory));

            // The row collection is a bulk collection so added devices can go in with one AddRange
            // call.
            Devices = new BulkObservableCollection<MainWindowDeviceModel>();
            SelectedDevices = new ObservableCollection<MainWindowDeviceModel>();

            // Any change of the rows or of the selection changes the status bar.
            Devices.CollectionChanged += OnCollectionChanged;
            SelectedDevices.CollectionChanged += OnCollectionChanged;

            ScanCommand = cmdFactory.CreateAsyncCommand(_ => ScanAsync(), _ => !IsBusy);
            AddDeviceCommand = cmdFactory.CreateAsyncCommand(_ => _dialogService.ShowAddDeviceDialogAsync(), _ => !IsBusy);
            // The context is built when the command runs, not when selection changes; CanExecute
            // is false while that dialog is already shown.
            CredentialManagerCommand = cmdFactory.CreateAsyncCommand(
                async _ => await _dialogService.ShowCredentialManagerDialogAsync(await GetSelectedContextAsync().ConfigureAwait(false)).ConfigureAwait(false),
                _ => DevicesSelected && !_dialogService.IsCredentialManagerDialogShown);
            ChangeCustomKeyCommand = cmdFactory.CreateAsyncCommand(
                async _ => await _dialogService.ShowChangeCustomKeyDialogAsync(await GetSelectedContextAsync().ConfigureAwait(false)).ConfigureAwait(false),
                _ => DevicesSelected && !_dialogService.IsChangeCustomKeyDialogShown);
            // Network settings need exactly one selected row, unlike the other device dialogs that
            // accept any non-empty selection.
            NetworkSettingsCommand = cmdFactory.CreateAsyncCommand(
                async _ => await _dialogService.ShowNetworkSettingsDialogAsync(await GetSelectedContextAsync().ConfigureAwait(false)).ConfigureAwait(false),
                _ => SelectedDevices.Count == 1 && !_dialogService.IsNetworkSettingsDialogShown);
            FirmwareManagerCommand = cmdFactory.CreateAsyncCommand(
                async _ => await _dialogService.ShowFirmwareManagerDialogAsync(await GetSelectedContextAsync().ConfigureAwait(false)).ConfigureAwait(false),
                _ => DevicesSelected && !_dialogService.IsFirmwareManagerDialogShown);
            ImportCommand = cmdFactory.CreateAsyncCommand(_ => ImportAsync(), _ => !IsBusy && !_dialogService.IsImportFileSelectionDialogShown);
            // Export needs at least one row besides not being busy.
            ExportCommand = cmdFactory.CreateAsyncCommand(_ => ExportAsync(), _ => !IsBusy && Devices.Count > 0 && !_dialogService.IsExportFileSelectionDialogShown);
            AboutCommand = cmdFactory.CreateAsyncCommand(_ => _dialogService.ShowAboutBoxDialogAsync(), _ => !_dialogService.IsAboutBoxDialogShown);
            // The help file is fetched anew each time the command runs.
            HelpCommand = cmdFactory.CreateAsyncCommand(
                async _ => await _dialogService.ShowHelpDialogAsync(await _resourceAccessService.GetHelpFileAsync().ConfigureAwait(false)).ConfigureAwait(false),
                _ => !_dialogService.IsHelpDialogShown);
            OptionsCommand = cmdFactory.CreateAsyncCommand(_ => _dialogService.ShowOptionsDialogAsync(), _ => !_dialogService.IsOptionsDialogShown);

            // One button per plugin; its dialog works on the selected devices.
            Plugins = plugins.Select(plugin => new PluginModel(
                cmdFactory.CreateAsyncCommand(_ => ShowPluginDialogAsync(plugin), _ => DevicesSelected && !_dialogService.IsPluginDialogShown(plugin)),
                plugin)).ToList();

            // Registered last, after the collections and commands the handlers use exist.
            _messenger.Register<DevicesAddedMessage>(this);
            _messenger.Register<DevicesChangedMessage>(this);
            _messenger.Register<InvalidateDevicesMessage>(this);
            _messenger.Register<DeviceIssuesChangedMessage>(this);
            _messenger.Register<DiscoveryProgressMessage>(this);
            _messenger.Register<CredentialChangedMessage>(this);
            _messenger.Register<DevicesRequiresRescanMessage>(this);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the rows of the devices in the device repository.
        /// </summary>
        public BulkObservableCollection<MainWindowDeviceModel> Devices { get; }

        /// <summary>
        /// Gets the selected rows.
        /// </summary>
        public ObservableCollection<MainWindowDeviceModel> SelectedDevices { get; }

        /// <summary>
        /// Gets one button per registered plugin.
        /// </summary>
        public IReadOnlyList<PluginModel> Plugins { get; }

        public ICommand ScanCommand { get; }

        public ICommand AddDeviceCommand { get; }

        public ICommand CredentialManagerCommand { get; }

        public ICommand ChangeCustomKeyCommand { get; }

        public ICommand NetworkSettingsCommand { get; }

        public ICommand FirmwareManagerCommand { get; }

        public ICommand ImportCommand { get; }

        public ICommand ExportCommand { get; }

        public ICommand AboutCommand { get; }

        public ICommand HelpCommand { get; }

        public ICommand OptionsCommand { get; }

        /// <summary>
        /// Gets the number of devices found, and of the selected ones when rows are selected.
        /// </summary>
        public string StatusLine => DevicesSelected
            ? string.Format(Resources.StatusLine_NumDevicesPlusSelected, Devices.Count, SelectedDevices.Count)
            : string.Format(Resources.StatusLine_NumDevices, Devices.Count);

        /// <summary>
        /// Gets the note on the rows with issues; empty when no row has one.
        /// </summary>
        public string IssuesNote
        {
            get
            {
                // Counts rows with a non-empty issue text: 0 gives the empty string, 1 the
                // single-issue note, 2 or more the plural note.
                var count = Devices.Count(d => !string.IsNullOrEmpty(d.DeviceIssues));
                return count == 0 ? string.Empty : count == 1 ? Resources.Note_Issues_OneDetected : Resources.Note_Issues_MultipleDetected;
            }
        }

        /// <summary>
        /// Gets each issue of the rows followed by the devices it affects, or the all-clear text.
        /// </summary>
        public string IssuesToolTip
        {
            get
            {
                // Splits each row's issues by line and groups by issue text, so each issue is
                // listed once, followed by its rows indented by two spaces and shown through the
                // row's ToString. Example: row A with "X" and "Y", row B with "X" gives "X", "
                // A", "  B", "Y", "  A", one a line.
                var issues = Devices
                    .Where(d => !string.IsNullOrEmpty(d.DeviceIssues))
                    .SelectMany(d => d.DeviceIssues.Split(Environment.NewLine).Select(issue => (issue, device: d)))
                    .GroupBy(x => x.issue, x => x.device)
                    .Select(g => string.Join(Environment.NewLine, g.Select(d => "  " + d).Prepend(g.Key)))
                    .ToList();

                // The all-clear text is shown only when no row has any issue.
                return issues.Count == 0 ? Resources.ToolTip_Issues_Ok : string.Join(Environment.NewLine, issues);
            }
        }

        /// <summary>
        /// Gets or sets the progress of the running discovery, 0 to 100.
        /// </summary>
        public int DiscoveryProgress
        {
            get => _discoveryProgress;
            set => SetProperty(ref _discoveryProgress, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is busy.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        #endregion

        #region Message handlers

        /// <summary>
        /// Rows are prepared off the UI thread one device at a time, each awaiting its validation
        /// and credential lookup, and only then added together on the UI thread.
        /// </summary>
        public async Task HandleAsync(DevicesAddedMessage message)
        {
            var rows = new List<MainWindowDeviceModel>();

            foreach (var device in message.Devices)
            {
                var row = _mapper.Map<MainWindowDeviceModel>(device);
                // The Id is captured rather than the device, so the report looks the device up
                // again when clicked and shows the repository's state at that moment.
                var id = device.Id;
                row.ShowDeviceIssuesCommand = _cmdFactory.CreateAsyncCommand(_ => ShowDeviceReportAsync(id), _ => !_dialogService.IsDeviceReportDialogShown);
                row.DeviceIssues = await GetIssuesAsync(device).ConfigureAwait(false);
                // HasCredential is true whenever the repository returns a non-null credential for
                // this Id.
                row.HasCredential = await _credentialRepository.GetCredentialAsync(id).ConfigureAwait(false) != null;
                rows.Add(row);
            }

            await _wpfContext.InvokeAsync(() =>
            {
                // The status properties are raised explicitly after the batch is added.
                Devices.AddRange(rows);
                RaiseStatusChanged();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Device changes remap the row's data; issue changes refresh only issues and credential.
        /// </summary>
        public Task HandleAsync(DevicesChangedMessage message) => UpdateRowsAsync(message.Devices, true);

        public Task HandleAsync(DeviceIssuesChangedMessage message) => UpdateRowsAsync(message.Devices, false);

        public Task HandleAsync(InvalidateDevicesMessage message) => _wpfContext.InvokeAsync(() =>
        {
            // Selection is cleared first so it never holds rows that were removed; the rows'
            // commands are disposed before the rows are dropped.
            SelectedDevices.Clear();
            DisposeCommands(Devices.Select(d => d.ShowDeviceIssuesCommand));
            Devices.Clear();
            RaiseStatusChanged();
        });

        /// <summary>
        /// Only the progress value changes; it is set on the UI thread where the binding reads it.
        /// </summary>
        public Task HandleAsync(DiscoveryProgressMessage message) => _wpfContext.InvokeAsync(() => DiscoveryProgress = message.Progress);

        public Task HandleAsync(CredentialChangedMessage message) => _wpfContext.InvokeAsync(() =>
        {
            // Rows match by Id; a null credential clears the flag.
            foreach (var row in Devices.Where(d => d.Id == message.DeviceId))
            {
                row.HasCredential = message.Credential != null;
            }
        });

        public Task HandleAsync(DevicesRequiresRescanMessage message) => _wpfContext.InvokeAsync(() =>
        {
            // This handler only sets the flag; nothing here clears it.
            foreach (var row in Devices.Where(d => message.Devices.Any(x => x.Id == d.Id)))
            {
                row.RescanRequired = true;
            }
        });

        #endregion

        #region Public Methods

        /// <summary>
        /// Unregisters the message handlers and releases the commands.
        /// </summary>
        public override void Dispose()
        {
            // One Unregister per message type registered in the constructor.
            _messenger.Unregister<DevicesAddedMessage>(this);
            _messenger.Unregister<DevicesChangedMessage>(this);
            _messenger.Unregister<InvalidateDevicesMessage>(this);
            _messenger.Unregister<DeviceIssuesChangedMessage>(this);
            _messenger.Unregister<DiscoveryProgressMessage>(this);
            _messenger.Unregister<CredentialChangedMessage>(this);
            _messenger.Unregister<DevicesRequiresRescanMessage>(this);

            Devices.CollectionChanged -= OnCollectionChanged;
            SelectedDevices.CollectionChanged -= OnCollectionChanged;

            // Besides the fixed commands, each plugin button's and each row's report command is
            // released.
            DisposeCommands(new[]
            {
                ScanCommand, AddDeviceCommand, CredentialManagerCommand, ChangeCustomKeyCommand, NetworkSettingsCommand,
                FirmwareManagerCommand, ImportCommand, ExportCommand, AboutCommand, HelpCommand, OptionsCommand,
            }
            .Concat(Plugins.Select(p => p.Command))
            .Concat(Devices.Select(d => d.ShowDeviceIssuesCommand)));

            SelectedDevices.Clear();
            Devices.Dispose();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shared by the status line and by most dialog commands' CanExecute.
        /// </summary>
        private bool DevicesSelected => SelectedDevices.Count > 0;

        private static void DisposeCommands(IEnumerable<ICommand> commands)
        {
            // Commands that are not IDisposable are skipped; the list is materialized before any
            // is disposed.
            foreach (var command in commands.OfType<IDisposable>().ToList())
            {
                command.Dispose();
            }
        }

        private void OnCollectionChanged(object sender, EventArgs e) => RaiseStatusChanged();

        /// <summary>
        /// The three status texts are computed from rows and selection on each read, so all of them
        /// are raised together.
        /// </summary>
        private void RaiseStatusChanged()
        {
            RaisePropertyChanged(nameof(StatusLine));
            RaisePropertyChanged(nameof(IssuesNote));
            RaisePropertyChanged(nameof(IssuesToolTip));
        }

        /// <summary>
        /// The issues of a device, one a line; empty when it has none.
        /// </summary>
        private async Task<string> GetIssuesAsync(Device device)
            => string.Join(Environment.NewLine, await _deviceValidationService.GetValidationErrorsAsync(device).ConfigureAwait(false));

        /// <summary>
        /// Refreshes the issues and credential of the rows of <paramref name="devices"/>, and with
        /// <paramref name="mapDevice"/> their device data as well.
        /// </summary>
        private async Task UpdateRowsAsync(IEnumerable<Device> devices, bool mapDevice)
        {
            // Devices are handled in turn: issues and credential are fetched off the UI thread,
            // then applied on it to every row with the same Id; devices with no row change
            // nothing.
            foreach (var device in devices)
            {
                var issues = await GetIssuesAsync(device).ConfigureAwait(false);
                var hasCredential = await _credentialRepository.GetCredentialAsync(device.Id).ConfigureAwait(false) != null;

                await _wpfContext.InvokeAsync(() =>
                {
                    foreach (var row in Devices.Where(d => d.Id == device.Id))
                    {
                        if (mapDevice)
                        {
                            // Maps onto the row, so its command, issues and rescan flag stay.
                            _mapper.Map(device, row);
                        }

                        // Set after any mapping, for both change and issue messages.
                        row.DeviceIssues = issues;
                        row.HasCredential = hasCredential;
                    }
                }).ConfigureAwait(false);
            }

            // Raised once after the loop, even when no device was passed.
            await _wpfContext.InvokeAsync(RaiseStatusChanged).ConfigureAwait(false);
        }

        /// <summary>
        /// The selected rows' devices, as the device repository holds them.
        /// </summary>
        private async Task<ViewModelContext> GetSelectedContextAsync()
            => new ViewModelContext(await _deviceRepository.QueryAsync(SelectedDevices.Select(d => d.Id).ToList()).ConfigureAwait(false));

        /// <summary>
        /// While discovery runs the busy flag blocks Scan, Add, Import and Export; found devices
        /// reach the rows through messages, not through this method.
        /// </summary>
        private async Task ScanAsync()
        {
            using (this.StartBusyIndication())
            {
                await _deviceDiscoveryService.DiscoverAsync().ConfigureAwait(false);
            }
        }

        private async Task ShowDeviceReportAsync(string deviceId)
        {
            // Queried by Id at click time; when the repository no longer holds the device, no
            // dialog opens.
            var device = await _deviceRepository.QueryAsync(deviceId).ConfigureAwait(false);

            if (device != null)
            {
                await _dialogService.ShowDeviceReportDialogAsync(new ViewModelContext(new[] { device })).ConfigureAwait(false);
            }
        }

        private async Task ShowPluginDialogAsync(IPlugin plugin)
        {
            // The plugin dialog gets the same selected devices as the other dialogs, mapped to its
            // own context type.
            var context = _mapper.Map<PluginViewModelContext>(await GetSelectedContextAsync().ConfigureAwait(false));
            await _dialogService.ShowPluginDialogAsync(plugin, context).ConfigureAwait(false);
        }

        private async Task ImportAsync()
        {
            // This options object is modified and written back by StoreDirectoryAsync after a
            // successful import.
            var options = _optionRepository.Get();
            var file = await _dialogService.ShowImportFileSelectionDialogAsync(options.ImportExportDirectory).ConfigureAwait(false);

            // No file means the dialog was cancelled.
            if (string.IsNullOrEmpty(file))
            {
                return;
            }

            using (this.StartBusyIndication())
            {
                await _importerExporterService.ImportAsync(file).ConfigureAwait(false);
                // Stored only after the import completes; if the import throws, this line is
                // skipped while the using block still ends the busy indication.
                await StoreDirectoryAsync(options, file).ConfigureAwait(false);
            }
        }

        private async Task ExportAsync()
        {
            var options = _optionRepository.Get();
            var file = await _dialogService.ShowExportFileSelectionDialogAsync(options.ImportExportDirectory).ConfigureAwait(false);

            // An empty or null file name ends the export without busy indication, as for import.
            if (string.IsNullOrEmpty(file))
            {
                return;
            }

            using (this.StartBusyIndication())
            {
                // Exports every device the repository holds, not just the rows shown or the
                // selected ones.
                await _importerExporterService.ExportAsync(await _deviceRepository.GetAllAsync().ConfigureAwait(false), file).ConfigureAwait(false);
                await StoreDirectoryAsync(options, file).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The next file dialog starts in the folder of the chosen file.
        /// </summary>
        private Task StoreDirectoryAsync(Configurations.AppOptions options, string file)
        {
            // A relative name is first resolved against the current directory, so "devices.csv"
            // run from "C:\data" stores "C:\data".
            options.ImportExportDirectory = Path.GetDirectoryName(Path.GetFullPath(file));
            return _optionRepository.UpdateAsync(options);
        }

        #endregion
    }
}
