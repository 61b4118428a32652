// Stands in for the WPF views: the dialogs, shown with the console view instead of WPF windows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Disposables;
using System.Security;
using System.Threading.Tasks;
using Autofac;
using Ixdalin.AMCIPConfig.Contracts;
using Ixdalin.AMCIPConfig.Contracts.Services;
using Ixdalin.AMCIPConfig.Core.Services;
using Ixdalin.AMCIPConfig.Core.Validators;
using Ixdalin.AMCIPConfig.Core.ViewModels;

namespace Ixdalin.AMCIPConfig.Views
{
    /// <summary>
    /// Shows each dialog's view model, resolved in a child scope that holds the dialog's context and
    /// validators, with the console view until it closes; file dialogs and message boxes are
    /// lines of text.
    /// </summary>
    internal sealed class DialogService : IDialogService
    {
        private readonly ILifetimeScope _scope;
        private readonly ConsoleView _view;
        private readonly string _logFolder;
        private readonly HashSet<object> _shown = new HashSet<object>();

        public DialogService(ILifetimeScope scope, ConsoleView view, string logFolder)
        {
            _scope = scope ?? throw new ArgumentNullException(nameof(scope));
            _view = view ?? throw new ArgumentNullException(nameof(view));
            _logFolder = logFolder ?? throw new ArgumentNullException(nameof(logFolder));
        }

        public bool IsAboutBoxDialogShown => IsShown(typeof(IAboutBoxViewModel));
        public bool IsHelpDialogShown => IsShown(nameof(ShowHelpDialogAsync));
        public bool IsCredentialManagerDialogShown => IsShown(typeof(ICredentialManagerViewModel));
        public bool IsChangeCustomKeyDialogShown => IsShown(typeof(IChangeCredentialViewModel));
        public bool IsRequestCredentialDialogShown => IsShown(typeof(IRequestCredentialViewModel));
        public bool IsRequestDisplayKeyDialogShown => IsShown(typeof(IRequestDisplayKeyCredentialViewModel));
        public bool IsRequestNewCustomKeyDialogShown => IsShown(typeof(IRequestNewCustomKeyCredentialViewModel));
        public bool IsFirmwareManagerDialogShown => IsShown(typeof(IFirmwareManagerViewModel));
        public bool IsFirmwareSelectionDialogShown => IsShown(nameof(ShowFirmwareSelectionDialogAsync));
        public bool IsImportFileSelectionDialogShown => IsShown(nameof(ShowImportFileSelectionDialogAsync));
        public bool IsExportFileSelectionDialogShown => IsShown(nameof(ShowExportFileSelectionDialogAsync));
        public bool IsNetworkSettingsDialogShown => IsShown(typeof(INetworkSettingsViewModel));
        public bool IsOptionsDialogShown => IsShown(typeof(IOptionsViewModel));
        public bool IsDeviceReportDialogShown => IsShown(typeof(IDeviceReportViewModel));

        public bool IsPluginDialogShown(IPlugin plugin) => IsShown(plugin);

        public Task ShowAboutBoxDialogAsync() => ShowAsync<IAboutBoxViewModel>();

        public async Task ShowHelpDialogAsync(string file)
        {
            using (Open(nameof(ShowHelpDialogAsync)))
            {
                _view.WriteLine(await File.ReadAllTextAsync(file).ConfigureAwait(false));
            }
        }

        public Task ShowCredentialManagerDialogAsync(ViewModelContext context) => ShowAsync<ICredentialManagerViewModel>(context);

        public Task ShowChangeCustomKeyDialogAsync(ViewModelContext context) => ShowAsync<IChangeCredentialViewModel>(context);

        public Task<SecureString> ShowRequestCredentialDialogAsync(ViewModelContext context, IEnumerable<IInputValidator> validators) =>
            ShowAsync<IRequestCredentialViewModel>(context, validators, vm => vm.EnteredCredential);

        public Task<SecureString> ShowRequestDisplayKeyDialogAsync(ViewModelContext context, IEnumerable<IInputValidator> validators) =>
            ShowAsync<IRequestDisplayKeyCredentialViewModel>(context, validators, vm => vm.EnteredCredential);

        public Task<SecureString> ShowRequestNewCustomKeyDialogAsync(ViewModelContext context, IEnumerable<IInputValidator> validators) =>
            ShowAsync<IRequestNewCustomKeyCredentialViewModel>(context, validators, vm => vm.EnteredCredential);

        public Task ShowFirmwareManagerDialogAsync(ViewModelContext context) => ShowAsync<IFirmwareManagerViewModel>(context);

        public Task<string> ShowFirmwareSelectionDialogAsync(string directory) => AskFileAsync(nameof(ShowFirmwareSelectionDialogAsync), "*.frd;*.amc", directory);

        public Task<string> ShowImportFileSelectionDialogAsync(string directory) => AskFileAsync(nameof(ShowImportFileSelectionDialogAsync), "*.mdx", directory);

        public Task<string> ShowExportFileSelectionDialogAsync(string directory) => AskFileAsync(nameof(ShowExportFileSelectionDialogAsync), "*.mdx", directory);

        public Task ShowAddDeviceDialogAsync() => ShowAsync<IAddDeviceViewModel>();

        public Task ShowNetworkSettingsDialogAsync(ViewModelContext context) => ShowAsync<INetworkSettingsViewModel>(context);

        public Task ShowOptionsDialogAsync() => ShowAsync<IOptionsViewModel>();

        public Task ShowDeviceReportDialogAsync(ViewModelContext context) => ShowAsync<IDeviceReportViewModel>(context);

        public async Task ShowPluginDialogAsync(IPlugin plugin, PluginViewModelContext context)
        {
            using (Open(plugin))
            {
                var viewModel = plugin.CreateViewModel(context);

                try
                {
                    await _view.ShowAsync(viewModel).ConfigureAwait(false);
                }
                finally
                {
                    (viewModel as IDisposable)?.Dispose();
                }
            }
        }

        public Task ShowMessageBoxAsync(string message, string title, MessageSeverity severity = MessageSeverity.Information)
        {
            _view.WriteLine($"[{severity}] {title}");
            _view.WriteLine(message);
            return Task.CompletedTask;
        }

        public Task OpenLogFolderAsync()
        {
            _view.WriteLine($"Log folder: {_logFolder}");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Nothing to release: each dialog's scope is disposed when the dialog closes.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Resolves the dialog's view model in a child scope holding the context and validators,
        /// shows it until it closes, takes its result and disposes the scope with the view model.
        /// </summary>
        private async Task<SecureString> ShowAsync<TViewModel>(ViewModelContext context = null, IEnumerable<IInputValidator> validators = null, Func<TViewModel, SecureString> result = null)
            where TViewModel : IViewModel
        {
            using (Open(typeof(TViewModel)))
            using (var scope = _scope.BeginLifetimeScope(builder =>
            {
                if (context != null)
                {
                    builder.RegisterInstance(context);
                }

                if (validators != null)
                {
                    builder.RegisterInstance(validators);
                }
            }))
            {
                var viewModel = scope.Resolve<TViewModel>();
                await _view.ShowAsync(viewModel).ConfigureAwait(false);
                return result?.Invoke(viewModel);
            }
        }

        /// <summary>
        /// Prints the folder and reads a path (relative to it); an empty line cancels.
        /// </summary>
        private async Task<string> AskFileAsync(string key, string filter, string directory)
        {
            using (Open(key))
            {
                _view.WriteLine($"Choose a file ({filter}) in {(string.IsNullOrEmpty(directory) ? "the current folder" : directory)}: type its path, or an empty line to cancel");
                var line = await _view.ReadLineAsync().ConfigureAwait(false);
                return string.IsNullOrWhiteSpace(line) ? null : Path.GetFullPath(Path.Combine(directory ?? string.Empty, line.Trim()));
            }
        }

        private IDisposable Open(object key)
        {
            lock (_shown)
            {
                _shown.Add(key);
            }

            return Disposable.Create(() =>
            {
                lock (_shown)
                {
                    _shown.Remove(key);
                }
            });
        }

        private bool IsShown(object key)
        {
            lock (_shown)
            {
                return _shown.Contains(key);
            }
        }
    }
}
