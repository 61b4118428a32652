using System;
using System.ComponentModel;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    /// <summary>
    /// Defines the <see cref="IViewModel" /> interface.
    /// </summary>
    public interface IViewModel : INotifyPropertyChanged, IDisposable
    {
    }
}
