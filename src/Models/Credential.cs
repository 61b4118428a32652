using System;
using System.Security;

namespace Ixdalin.AMCIPConfig.Core.Models
{
    /// <summary>
    /// Defines an user credential with an associated password usage.
    /// </summary>
    public class Credential
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Credential"/> class.
        /// </summary>
        public Credential()
        {
            // The default credential is FixedKey with no secret value.
            UserCredential = null;
            CredentialType = CredentialType.FixedKey;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Credential"/> class.
        /// </summary>
        /// <exception cref="ArgumentNullException">credential</exception>
        public Credential(SecureString credential, CredentialType credentialType)
        {
            // A null secret throws ArgumentNullException. FixedKey cannot be paired with a secret
            // and throws ArgumentException, so use the parameterless constructor for it.
            UserCredential = credential ?? throw new ArgumentNullException(nameof(credential));
            CredentialType = credentialType;

            if (credential != null && credentialType == CredentialType.FixedKey)
            {
                throw new ArgumentException("Invalid combination of credential and device key", nameof(credentialType));
            }
        }

        /// <summary>
        /// Gets the user credentials.
        /// </summary>
        /// <value>
        /// The user credentials.
        /// </value>
        public SecureString UserCredential { get; }

        /// <summary>
        /// Gets the type of credential.
        /// </summary>
        /// <value>
        /// The type of credential.
        /// </value>
        public CredentialType CredentialType { get; }
    }
}
