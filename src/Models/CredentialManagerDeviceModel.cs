using Ixdalin.AMCIPConfig.Contracts.Common;
using Ixdalin.AMCIPConfig.Contracts.Common.Rules;
using Ixdalin.AMCIPConfig.Core.Models;

namespace Ixdalin.AMCIPConfig.Core.Models
{
    /// <summary>
    /// UI model for a <see cref="Device" /> instance.
    /// Used to configure a <see cref="Device" /> with an individual custom key.
    /// </summary>
    /// <seealso cref="Ixdalin.AMCIPConfig.Contracts.Common.BindableBase" />
    internal sealed class CredentialManagerDeviceModel : BindableBase
    {
        /// <summary>
        /// Raises change notification only when a different reference is assigned, because the
        /// Credential class does not override equality.
        /// </summary>
        private Credential _credential;

        private string _statusLine;

        private string _name;

        private string _id;

        private bool _requiresCustomKey;

        /// <summary>Gets or sets the device identifier.</summary>
        /// <value>The device identifier.</value>
        public string Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        /// <summary>Gets or sets the name of the device.</summary>
        /// <value>The name of the device.</value>
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name,  value);
        }


        /// <summary>
        /// Plain auto-property with no change notification, unlike the other members.
        /// </summary>
        public bool LegacyCommunication { get; set; }

        /// <summary>
        /// Gets or sets the credential.
        /// </summary>
        /// <value>
        /// The credential.
        /// </value>
        public Credential Credential
        {
            get
            {
                return _credential;
            }
            set
            {
                SetProperty(ref _credential, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="CredentialManagerDeviceModel"/> requires custom key.
        /// </summary>
        /// <value>
        ///   <c>true</c> if requires custom key; otherwise, <c>false</c>.
        /// </value>
        public bool RequiresCustomKey
        {
            get
            {
                return _requiresCustomKey;
            }
            set
            {
                SetProperty(ref _requiresCustomKey, value);
            }
        }

        /// <summary>
        /// Gets or sets the status line.
        /// </summary>
        /// <value>
        /// The status line.
        /// </value>
        public string StatusLine
        {
            // Text shown to the user for this device. It is set by callers and not computed here.
            get => _statusLine;
            set => SetProperty(ref _statusLine, value);
        }

        
    }
}
