using System;
using System.ComponentModel;
using Ixdalin.AMCIPConfig.Core.Common;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    /// <summary>
    /// Defines the <see cref="IOptionsViewModel" /> interface.
    /// </summary>
    public interface IOptionsViewModel : IViewModel, INotifyPropertyChanged, IBusyIndication, IDisposable
    {
    }
}
