using System;

namespace Ixdalin.AMCIPConfig.Contracts.Models
{
    /// <summary>
    /// Capabilities of a device; the values equal the core's, which is mapped by number.
    /// </summary>
    [Flags]
    public enum DeviceCapabilities : byte
    {
        /// <summary>No capabilities.</summary>
        None = 0b00000000,

        /// <summary>DTLS capability.</summary>
        DTLS = 0b00000001,

        /// <summary>Can set gateway capability.</summary>
        CanSetGateway = 0b00000010,

        /// <summary>Can change port capability.</summary>
        CanChangePort = 0b00000100,
    }
}
