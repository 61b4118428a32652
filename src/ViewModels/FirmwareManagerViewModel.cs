/*
 * Hosts the firmware wizard: it maps the context's devices to rows once, builds each page from its
 * factory with those same rows, and moves forward one page at a time. Every page change goes
 * through ShowPage, which subscribes to the page's PropertyChanged, so any change on a page
 * re-raises CurrentPage and CanShowCloseButton and re-queries the commands on the UI thread.
 * MoveNextAsync detaches and disposes the old page before building the next, then awaits the work
 * the new page starts with under busy indication. Close first cancels the current page's work and
 * then runs the dialog's close command. Dispose releases the current page, the rows and the
 * commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using Ixdalin.AMCIPConfig.Contracts;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Models;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    /// <summary>
    /// Wizard that upgrades the firmware of the dialog's devices: welcome, select firmware, upgrade
    /// devices. Its device rows are shared with every page.
    /// </summary>
    internal sealed class FirmwareManagerViewModel : ViewModel, IFirmwareManagerViewModel
    {
        /// <summary>
        /// Factory i builds page i; _pageIndex picks the factory and the list's Count bounds the
        /// Next command.
        /// </summary>
        private readonly IReadOnlyList<Func<ObservableCollection<FirmwareManagerDeviceModel>, IFirmwareManagerPageViewModel>> _pageFactories;
        private readonly IWpfContext _wpfContext;
        private readonly ICommandManager _commandManager;
        /// <summary>
        /// Set by ShowPage from the constructor on, so it is never null once construction ends; the
        /// page handler is always detached from this field.
        /// </summary>
        private IFirmwareManagerPageViewModel _currentPage;
        /// <summary>
        /// Starts at 0 and only grows, by one per MoveNextAsync.
        /// </summary>
        private int _pageIndex;
        private bool _isBusy;

        /// <summary>
        /// Initializes a new instance of the <see cref="FirmwareManagerViewModel"/> class.
        /// </summary>
        /// <param name="pageFactories">One factory per page registration, in registration order
        /// (welcome, select firmware, upgrade devices); each is given the shared device rows.</param>
        public FirmwareManagerViewModel(IMapper mapper,
            IWpfContext wpfContext,
            ICommandManager commandManager,
            ICloseCommand closeCommand,
            ICommandFactory cmdFactory,
            ViewModelContext context,
            IEnumerable<Func<ObservableCollection<FirmwareManagerDeviceModel>, IFirmwareManagerPageViewModel>> pageFactories)
        {
            if (mapper == null) throw new ArgumentNullException(nameof(mapper));
            if (cmdFactory == null) throw new ArgumentNullException(nameof(cmdFactory));
            if (closeCommand == null) throw new ArgumentNullException(nameof(closeCommand));
            if (context == null) throw new ArgumentNullException(nameof(context));

            _wpfContext = wpfContext ?? throw new ArgumentNullException(nameof(wpfContext));
            _commandManager = commandManager ?? throw new ArgumentNullException(nameof(commandManager));
            // Copied to a list so the factories can be indexed and counted; an empty list makes
            // the first page lookup below throw.
            _pageFactories = pageFactories?.ToList() ?? throw new ArgumentNullException(nameof(pageFactories));

            // Rows are built once and the same collection goes to every page, so values one page
            // writes into them are seen by the next.
            Devices = new ObservableCollection<FirmwareManagerDeviceModel>(mapper.Map<IEnumerable<FirmwareManagerDeviceModel>>(context.Devices));

            // Example with three factories: Next can run at index 0 and 1 when the page allows it,
            // but never at index 2, since 2 < 2 is false.
            NextCommand = cmdFactory.CreateAsyncCommand(_ => MoveNextAsync(),
                _ => CurrentPage.CanEnableNextButton && _pageIndex < _pageFactories.Count - 1);

            // Closing first cancels what the current page runs, then closes the dialog.
            CloseCommand = cmdFactory.CreateCompositeCommand(
                cmdFactory.CreateAsyncCommand(_ => CurrentPage.CancelAsync()),
                closeCommand);

            // The first page is shown before the constructor returns, so CurrentPage is set before
            // the commands' CanExecute or any binding reads it.
            ShowPage(_pageFactories[0](Devices));
        }

        public ObservableCollection<FirmwareManagerDeviceModel> Devices { get; }

        public IFirmwareManagerPageViewModel CurrentPage => _currentPage;

        public bool CanShowCloseButton => CurrentPage.CanShowCloseButton;

        public ICommand NextCommand { get; }

        public ICommand CloseCommand { get; }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        /// <summary>
        /// Runs on the UI thread through InvokeAsync because page properties can change from
        /// background continuations; RaiseCanExecuteChanged makes the Next and Close commands
        /// re-evaluate.
        /// </summary>
        public Task UpdateBindingsAsync()
        {
            return _wpfContext.InvokeAsync(() =>
            {
                RaisePropertyChanged(nameof(CurrentPage));
                RaisePropertyChanged(nameof(CanShowCloseButton));
                _commandManager.RaiseCanExecuteChanged();
            });
        }

        public override void Dispose()
        {
            // Detached before disposing so the page's own notifications during Dispose no longer
            // reach this view model.
            _currentPage.PropertyChanged -= OnPagePropertyChanged;
            _currentPage.Dispose();

            foreach (var device in Devices)
            {
                device.Dispose();
            }

            // Rows are disposed one by one before the collection is emptied.
            Devices.Clear();

            foreach (var command in new[] { NextCommand, CloseCommand }.OfType<IDisposable>())
            {
                command.Dispose();
            }
        }

        /// <summary>
        /// Shows the next page and waits for the work it starts with: the select page reads the
        /// devices' versions, the upgrade page upgrades them.
        /// </summary>
        private async Task MoveNextAsync()
        {
            // Disposing the old page first means, for example, that the select page is released
            // before the upgrade page is built from the same rows.
            _currentPage.PropertyChanged -= OnPagePropertyChanged;
            _currentPage.Dispose();
            // Pre-increment: from index 0 the factory at 1 is used, and _pageIndex becomes 1.
            ShowPage(_pageFactories[++_pageIndex](Devices));

            using (this.StartBusyIndication())
            {
                // Pages that match neither case start no work, and the busy indication then ends
                // right away.
                switch (CurrentPage)
                {
                    case FirmwareManagerPageSelectFirmwareViewModel selectPage:
                        await selectPage.ReadVersionsAsync().ConfigureAwait(false);
                        break;
                    case FirmwareManagerPageUpgradeDevicesViewModel upgradePage:
                        await upgradePage.UpgradeAsync().ConfigureAwait(false);
                        break;
                }
            }
        }

        private void ShowPage(IFirmwareManagerPageViewModel page)
        {
            _currentPage = page;
            _currentPage.PropertyChanged += OnPagePropertyChanged;
            // Not awaited, so ShowPage stays synchronous and the constructor can call it.
            UpdateBindingsAsync().FireAndForgetSafeAsync();
        }

        private void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e) => UpdateBindingsAsync().FireAndForgetSafeAsync();
    }
}
