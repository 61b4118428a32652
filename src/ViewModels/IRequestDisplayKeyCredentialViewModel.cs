using System;
using System.ComponentModel;
using System.Security;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    /// <summary>
    /// Defines the <see cref="IRequestDisplayKeyCredentialViewModel" /> interface.
    /// </summary>
    public interface IRequestDisplayKeyCredentialViewModel : IViewModel, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Gets the user entered credential.
        /// </summary>
        SecureString EnteredCredential { get; }
    }
}
