using System;
using System.ComponentModel;
using System.Security;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    /// <summary>
    /// Defines the <see cref="IRequestNewCustomKeyCredentialViewModel" /> interface.
    /// </summary>
    public interface IRequestNewCustomKeyCredentialViewModel : IViewModel, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Gets the user entered credential.
        /// </summary>
        SecureString EnteredCredential { get; }
    }
}
