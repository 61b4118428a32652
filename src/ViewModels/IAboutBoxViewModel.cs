using System;
using System.ComponentModel;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    /// <summary>
    /// Defines the <see cref="IAboutBoxViewModel" /> interface.
    /// </summary>
    public interface IAboutBoxViewModel : IViewModel, INotifyPropertyChanged, IDisposable
    {
    }
}
