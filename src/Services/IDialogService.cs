using System;
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Contracts;
using Ixdalin.AMCIPConfig.Contracts.Services;
using Ixdalin.AMCIPConfig.Core.ViewModels;
using Ixdalin.AMCIPConfig.Core.Validators;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    /// <summary>
    /// Provides dialog service.
    /// </summary>
    public interface IDialogService : IPluginDialogService, IDisposable
    {
        /// <summary>
        /// Shows AboutBox dialog.
        /// </summary>
        Task ShowAboutBoxDialogAsync();

        /// <summary>
        /// Shows Help dialog.
        /// </summary>
        /// <param name="file">File to show.</param>
        Task ShowHelpDialogAsync(string file);

        /// <summary>
        /// Shows Credential Manager dialog.
        /// </summary>
        /// <param name="context">A <see cref="ViewModelContext"/>.</param>
        Task ShowCredentialManagerDialogAsync(ViewModelContext context);

        /// <summary>
        /// Shows Change custom Key dialog.
        /// </summary>
        /// <param name="context">A <see cref="ViewModelContext"/>.</param>
        Task ShowChangeCustomKeyDialogAsync(ViewModelContext context);

        /// <summary>
        /// Shows RequestCredential dialog.
        /// </summary>
        /// <param name="context">A <see cref="ViewModelContext"/>.</param>
        /// <param name="validators">Optional input validators.</param>
        Task<SecureString> ShowRequestCredentialDialogAsync(ViewModelContext context, IEnumerable<IInputValidator> validators);

        /// <summary>
        /// Shows RequestDisplayKeyCredential dialog.
        /// </summary>
        /// <param name="context">A <see cref="ViewModelContext"/>.</param>
        /// <param name="validators">Optional input validators.</param>
        Task<SecureString> ShowRequestDisplayKeyDialogAsync(ViewModelContext context, IEnumerable<IInputValidator> validators);

        /// <summary>
        /// Shows RequestNewCustomKeyCredential dialog.
        /// </summary>
        /// <param name="context">A <see cref="ViewModelContext"/>.</param>
        /// <param name="validators">Optional input validators.</param>
        Task<SecureString> ShowRequestNewCustomKeyDialogAsync(ViewModelContext context, IEnumerable<IInputValidator> validators);

        /// <summary>
        /// Shows Firmware upgrade manager dialog.
        /// </summary>
        /// <param name="context">A <see cref="ViewModelContext"/>.</param>
        Task ShowFirmwareManagerDialogAsync(ViewModelContext context);

        /// <summary>
        /// Shows the firmware (*.frd;*.amc) selection dialog asynchronously.
        /// </summary>
        /// <param name="directory">A directory used to show the content of.</param>
        Task<string> ShowFirmwareSelectionDialogAsync(string directory);

        /// <summary>
        /// Shows the import file (*.mdx) selection dialog asynchronously.
        /// </summary>
        /// <param name="directory">A directory used to show the content of.</param>
        Task<string> ShowImportFileSelectionDialogAsync(string directory);

        /// <summary>
        /// Shows the export file (*.mdx) selection dialog asynchronously.
        /// </summary>
        /// <param name="directory">A directory used to show the content of.</param>
        Task<string> ShowExportFileSelectionDialogAsync(string directory);

        /// <summary>
        /// Shows the Add Device dialog.
        /// </summary>
        Task ShowAddDeviceDialogAsync();

        /// <summary>
        /// Shows Network Settings dialog.
        /// </summary>
        /// <param name="context">A <see cref="ViewModelContext"/>.</param>
        Task ShowNetworkSettingsDialogAsync(ViewModelContext context);

        /// <summary>
        /// Shows device options dialog.
        /// </summary>
        Task ShowOptionsDialogAsync();

        /// <summary>
        /// Shows device report dialog.
        /// </summary>
        /// <param name="context">A <see cref="ViewModelContext"/>.</param>
        Task ShowDeviceReportDialogAsync(ViewModelContext context);

        /// <summary>
        /// Shows the dialog of a plugin.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        /// <param name="context">A <see cref="PluginViewModelContext"/>.</param>
        Task ShowPluginDialogAsync(IPlugin plugin, PluginViewModelContext context);

        /// <summary>
        /// Gets a value indicating whether AboutBox dialog is shown.
        /// </summary>
        bool IsAboutBoxDialogShown { get; }

        /// <summary>
        /// Gets a value indicating whether Help dialog is shown.
        /// </summary>
        bool IsHelpDialogShown { get; }

        /// <summary>
        /// Gets a value indicating whether credential manager dialog is shown.
        /// </summary>
        bool IsCredentialManagerDialogShown { get; }

        /// <summary>
        /// Gets a value indicating whether Change custom Key dialog is shown.
        /// </summary>
        bool IsChangeCustomKeyDialogShown { get; }

        /// <summary>
        /// Gets a value indicating whether RequestCredential dialog is shown.
        /// </summary>
        bool IsRequestCredentialDialogShown { get; }

        /// <summary>
        /// Gets a value indicating whether RequestDisplayKeyCredential dialog is shown.
        /// </summary>
        bool IsRequestDisplayKeyDialogShown { get; }

        /// <summary>
        /// Gets a value indicating whether RequestNewCustomKeyCredential dialog is shown.
        /// </summary>
        bool IsRequestNewCustomKeyDialogShown { get; }

        /// <summary>
        /// Gets a value indicating whether Firmware upgrade manager dialog is shown.
        /// </summary>
        bool IsFirmwareManagerDialogShown { get; }

        /// <summary>
        /// Gets a value indicating whether FirmwareSelection dialog is shown.
        /// </summary>
        bool IsFirmwareSelectionDialogShown { get; }

        /// <summary>
        /// Gets a value indicating whether ImportFileSelection dialog is shown.
        /// </summary>
        bool IsImportFileSelectionDialogShown { get; }

        /// <summary>
        /// Gets a value indicating whether ExportFileSelection dialog is shown.
        /// </summary>
        bool IsExportFileSelectionDialogShown { get; }

        /// <summary>
        /// Gets a value indicating whether Network Settings dialog is shown.
        /// </summary>
        bool IsNetworkSettingsDialogShown { get; }

        /// <summary>
        /// Gets a value indicating whether options dialog is shown.
        /// </summary>
        bool IsOptionsDialogShown { get; }

        /// <summary>
        /// Gets a value indicating whether device report dialog is shown.
        /// </summary>
        bool IsDeviceReportDialogShown { get; }

        /// <summary>
        /// Gets a value indicating whether the dialog of the specified plugin is shown.
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        bool IsPluginDialogShown(IPlugin plugin);
    }
}
