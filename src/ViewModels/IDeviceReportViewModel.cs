using System;
using System.ComponentModel;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    /// <summary>
    /// Defines the <see cref="IDeviceReportViewModel" /> interface.
    /// </summary>
    public interface IDeviceReportViewModel : IViewModel, INotifyPropertyChanged, IDisposable
    {
    }
}
