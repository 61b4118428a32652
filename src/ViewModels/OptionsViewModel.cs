/*
 * Edits the application options stored in IAppOptionRepository and saves them back. The
 * constructor reads the stored AppOptions once, keeps that instance, and maps it into the bindable
 * AppOptionsModel exposed as Options. SaveCommand is enabled only when Options has no errors and
 * maps to a value that differs from the kept instance. Saving copies the edited fields onto that
 * instance, passes it to the repository, and is joined with the close command. OpenLogFolder asks
 * the dialog service to open the log folder while busy indication is active.
 */
using AutoMapper;
using Ixdalin.AMCIPConfig.Contracts;
using Ixdalin.AMCIPConfig.Core.Common;
using Ixdalin.AMCIPConfig.Core.Configurations;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.AMCIPConfig.Core.Repositories;
using Ixdalin.AMCIPConfig.Core.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    internal sealed class OptionsViewModel : ViewModel, IOptionsViewModel
    {
        private readonly IAppOptionRepository _optionsRepository;
        private readonly AppOptions _appOptions;
        private readonly IMapper _mapper;
        private bool _isBusy;
        private readonly IDialogService _dialogService;

        public OptionsViewModel(IMapper mapper,
            IDialogService dialogService,
            ICloseCommand closeCommand,
            ICommandFactory cmdFactory,
            IAppOptionRepository optionsRepository)
        {

            if (closeCommand == null)
            {
                throw new ArgumentNullException(nameof(closeCommand));
            }

            if (cmdFactory == null)
            {
                throw new ArgumentNullException(nameof(cmdFactory));
            }

            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _optionsRepository = optionsRepository ?? throw new ArgumentNullException(nameof(optionsRepository));

            // This one instance is both the comparison baseline for CanSaveChanges and the object
            // that SaveChangesAsync changes and writes.
            _appOptions = _optionsRepository.Get();
            Options = _mapper.Map<AppOptionsModel>(_appOptions);

            // The save's availability follows CanSaveChanges. Composing it with closeCommand makes
            // a single command save and then close.
            SaveCommand = cmdFactory.CreateCompositeCommand(
                cmdFactory.CreateAsyncCommand(_ => SaveChangesAsync(), _ => CanSaveChanges()),
                closeCommand
                );

            CloseCommand = closeCommand;

            OpenLogFolder = cmdFactory.CreateAsyncCommand(_ => OpenLogFolderAsync());
            _optionsRepository = optionsRepository;
        }

        public AppOptionsModel Options { get; set; }

        public ICommand SaveCommand { get; }

        public ICommand CloseCommand { get; }

        public ICommand OpenLogFolder { get; }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public override void Dispose()
        {
            // Each of these commands is disposed only if it implements IDisposable.
            var commands = new[] { CloseCommand, SaveCommand };

            foreach (var disposableCommand in commands.OfType<IDisposable>())
            {
                disposableCommand.Dispose();
            }
        }

        private async Task SaveChangesAsync()
        {
            using (this.StartBusyIndication())
            {
                // The model holds the timeout as text, which is parsed here. int.Parse throws on
                // text that is not a whole number, so saving relies on Options having passed
                // validation first.
                _appOptions.DiscoveryTimeout = int.Parse(Options.DiscoveryTimeout);
                _appOptions.AmcLoggingEnabled = Options.AmcLoggingEnabled;
                // Only DiscoveryTimeout and AmcLoggingEnabled are copied. Any other fields of the
                // stored options are written back as they were loaded.
                await _optionsRepository.UpdateAsync(_appOptions).ConfigureAwait(false);
            }
        }

        private async Task OpenLogFolderAsync()
        {
            // Busy indication covers the whole call to the dialog service and ends even if that
            // call throws.
            using (this.StartBusyIndication())
            {
                await _dialogService.OpenLogFolderAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns false when there are validation errors or when mapping throws. Otherwise it
        /// returns true only when object.Equals reports that the mapped AppOptions differs from the
        /// kept instance. While HasErrors is true, the result is false whatever the values are.
        /// </summary>
        private bool CanSaveChanges()
        {
            if (Options.HasErrors)
            {
                return false;
            }

            try
            {
                return !Equals(_appOptions, _mapper.Map<AppOptions>(Options));
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
