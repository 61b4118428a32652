namespace Ixdalin.AMCIPConfig.Contracts.Services
{
    /// <summary>
    /// Severity of a message box.
    /// </summary>
    public enum MessageSeverity
    {
        /// <summary>An information.</summary>
        Information,

        /// <summary>An error.</summary>
        Error,
    }
}
