using System;
using System.ComponentModel;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    /// <summary>
    /// Defines the <see cref="IAddDeviceViewModel" /> interface.
    /// </summary>
    public interface IAddDeviceViewModel : IViewModel, INotifyPropertyChanged, IDisposable
    {
    }
}
