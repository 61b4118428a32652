namespace Ixdalin.AMCIPConfig.Core.Models
{
    /// <summary>
    /// Defines device state.
    /// </summary>
    public enum DeviceState
    {
        /// <summary>
        /// Default state.
        /// </summary>
        Default,

        /// <summary>
        /// Indicates that device is accessible, for example default credentials are valid.
        /// </summary>
        Unlocked,

        /// <summary>
        /// Indicates that device is locked, for example credentials are valid, but not the default credentials.
        /// </summary>
        Locked,

        /// <summary>
        /// Device was reloaded.
        /// </summary>
        Reload,
    }
}
