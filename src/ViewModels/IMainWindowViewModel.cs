using System;
using System.ComponentModel;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    /// <summary>
    /// Defines the <see cref="IMainWindowViewModel" /> interface.
    /// </summary>
    public interface IMainWindowViewModel : IViewModel, INotifyPropertyChanged, IDisposable
    {
    }
}
