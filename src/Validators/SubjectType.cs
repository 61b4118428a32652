namespace Ixdalin.AMCIPConfig.Core.Validators
{
    /// <summary>
    /// Specifies the type of subject to be validated.
    /// </summary>
    public enum SubjectType
    {
        /// <summary>
        /// The subject to be validated is the host name.
        /// </summary>
        HostName,

        /// <summary>
        /// The subject to be validated is the legacy key.
        /// </summary>
        LegacyKey,

        /// <summary>
        /// The subject to be validated is the display key.
        /// </summary>
        DisplayKey,

        /// <summary>
        /// The subject to be validated is the custom key.
        /// </summary>
        CustomKey,

        /// <summary>
        /// The subject to be validated is the fixed key.
        /// </summary>
        FixedKey,

        /// <summary>
        /// The subject to be validated is the IP address.
        /// </summary>
        IPAddress,

        /// <summary>
        /// The subject to be validated is the IP network mask.
        /// </summary>
        IPNetworkMask,

        /// <summary>
        /// The subject to be validated is the network port.
        /// </summary>
        NetworkPort,
    }
}
