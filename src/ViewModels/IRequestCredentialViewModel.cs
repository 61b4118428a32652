using System;
using System.ComponentModel;
using System.Security;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    /// <summary>
    /// Defines the <see cref="IRequestCredentialViewModel" /> interface.
    /// </summary>
    public interface IRequestCredentialViewModel : IViewModel, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Gets the user entered credential.
        /// </summary>
        SecureString EnteredCredential { get; }
    }
}
