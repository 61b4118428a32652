using System;
using System.ComponentModel;
using Ixdalin.AMCIPConfig.Core.Common;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    /// <summary>
    /// Defines the <see cref="INetworkSettingsViewModel" /> interface.
    /// </summary>
    public interface INetworkSettingsViewModel : IViewModel, INotifyPropertyChanged, IBusyIndication, IDisposable
    {
    }
}
