using System;
using System.ComponentModel;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    /// <summary>
    /// Defines the <see cref="ICredentialManagerViewModel" /> interface.
    /// </summary>
    public interface ICredentialManagerViewModel : IViewModel, INotifyPropertyChanged, IDisposable
    {
    }
}
