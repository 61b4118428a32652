using System;
using System.ComponentModel;
using Ixdalin.AMCIPConfig.Core.Common;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    /// <summary>
    /// Defines the <see cref="IChangeCustomKeyViewModel" /> interface.
    /// </summary>
    public interface IChangeCustomKeyViewModel : IViewModel, INotifyPropertyChanged, IBusyIndication, IDisposable
    {
    }
}
