using System;

namespace Ixdalin.AMCIPConfig.Core.Models
{
    /// <summary>
    /// Defines available device capabilities.
    /// </summary>
    [Flags]
    public enum DeviceCapabilities : byte
    {
        /// <summary>
        /// No capabilities.
        /// </summary>
        None = 0b00000000,

        /// <summary>
        /// DTLS capability.
        /// </summary>
        DTLS = 0b00000001,

        /// <summary>
        /// Can set gateway capability.
        /// </summary>
        /// <remarks>Also requires FW 6.53 and above.</remarks>
        CanSetGateway = 0b00000010,

        /// <summary>
        /// Can change port capability.
        /// </summary>
        /// <remarks>Also requires FW 6.53 and above.</remarks>
        CanChangePort = 0b00000100,
    }
}
