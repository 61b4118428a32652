namespace Ixdalin.AMCIPConfig.Contracts.Services
{
    /// <summary>
    /// Access to the clipboard text.
    /// </summary>
    public interface IClipboardService
    {
        /// <summary>Gets or sets the clipboard text.</summary>
        string Text { get; set; }
    }
}
