namespace Ixdalin.AMCIPConfig.Core.Common
{
    /// <summary>
    /// Defines the <see cref="IBusyIndication" /> interface.
    /// </summary>
    public interface IBusyIndication
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is busy.
        /// </summary>
        bool IsBusy { get; set; }
    }
}
