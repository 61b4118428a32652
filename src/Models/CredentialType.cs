namespace Ixdalin.AMCIPConfig.Core.Models
{
    /// <summary>
    /// Defines the type of credential.
    /// </summary>
    public enum CredentialType
    {
        /// <summary>
        /// Indicates that device has legacy AMC key.
        /// </summary>
        LegacyKey,

        /// <summary>
        /// Indicates that device has display key.
        /// </summary>
        DisplayKey,

        /// <summary>
        /// Indicates that device has custom key.
        /// </summary>
        CustomKey,

        /// <summary>
        /// Indicates that device has fixed key.
        /// </summary>
        FixedKey,
    }
}
