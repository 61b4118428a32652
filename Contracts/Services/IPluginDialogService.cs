using System.Threading.Tasks;

namespace Ixdalin.AMCIPConfig.Contracts.Services
{
    /// <summary>
    /// The dialogs a plugin may show.
    /// </summary>
    public interface IPluginDialogService
    {
        /// <summary>
        /// Shows a message box; the task completes when it is closed.
        /// </summary>
        Task ShowMessageBoxAsync(string message, string title, MessageSeverity severity = MessageSeverity.Information);

        /// <summary>
        /// Opens the program's log folder.
        /// </summary>
        Task OpenLogFolderAsync();
    }
}
