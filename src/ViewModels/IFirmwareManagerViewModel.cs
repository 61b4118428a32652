using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Common;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    /// <summary>
    /// Defines the <see cref="IFirmwareManagerViewModel" /> interface.
    /// </summary>
    public interface IFirmwareManagerViewModel : IViewModel, INotifyPropertyChanged, IBusyIndication, IDisposable
    {
        /// <summary>
        /// Updates bindings asynchronous.
        /// </summary>
        Task UpdateBindingsAsync();
    }
}
