// Stands in for the WPF views: the Windows clipboard.
using Ixdalin.AMCIPConfig.Contracts.Services;

namespace Ixdalin.AMCIPConfig.Views
{
    /// <summary>
    /// Keeps the copied text for the program's lifetime.
    /// </summary>
    internal sealed class ClipboardService : IClipboardService
    {
        public string Text { get; set; }
    }
}
