using System;
using System.ComponentModel;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    /// <summary>
    /// Defines the <see cref="IChangeCredentialViewModel" /> interface.
    /// </summary>
    public interface IChangeCredentialViewModel : IViewModel, INotifyPropertyChanged, IDisposable
    {
    }
}
