using Ixdalin.AMCIPConfig.Contracts.Common;

namespace Ixdalin.AMCIPConfig.Core.Models
{
    /// <summary>
    /// UI model for a <see cref="Device" /> instance.
    /// Used to configure a <see cref="Device" /> with an individual custom key.
    /// </summary>
    /// <seealso cref="Ixdalin.AMCIPConfig.Contracts.Common.BindableBase" />
    internal sealed class ChangeCustomKeyDeviceModel : BindableBase
    {

        /// <summary>
        /// Null means no new credential has been chosen.
        /// </summary>
        private Credential _credential;

        private bool _hasCredential;

        private bool _wasReset;


        private string _name;


        private string _id;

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
        /// Gets or sets the user credential.
        /// </summary>
        /// <value>
        /// The credential.
        /// </value>
        public Credential Credential
        {
            // Any change to Credential or WasReset also raises WasChanged, because WasChanged is
            // computed from them and has no setter of its own.
            get
            {
                return _credential;
            }
            set
            {
                SetProperty(ref _credential, value);
                RaisePropertyChanged(nameof(WasChanged));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has credential.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has credential; otherwise, <c>false</c>.
        /// </value>
        public bool HasCredential
        {
            get
            {
                return _hasCredential;
            }
            set
            {
                SetProperty(ref _hasCredential, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance was changed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance was changed; otherwise, <c>false</c>.
        /// </value>
        public bool WasChanged => Credential != null || WasReset;

        /// <summary>
        /// Gets or sets a value indicating whether this instance was reset.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance was reset; otherwise, <c>false</c>.
        /// </value>
        public bool WasReset
        {
            get
            {
                return _wasReset;
            }
            set
            {
                SetProperty(ref _wasReset, value);
                RaisePropertyChanged(nameof(WasChanged));
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification, so bindings do not see later changes.
        /// </summary>
        public bool LegacyCommunication { get; set; }
    }
}
