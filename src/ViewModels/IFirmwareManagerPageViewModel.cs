using System;
using System.Threading.Tasks;
using System.ComponentModel;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    /// <summary>
    /// Defines the <see cref="IFirmwareManagerPageViewModel" /> interface.
    /// </summary>
    public interface IFirmwareManagerPageViewModel : IViewModel, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether CanEnableNextButton.
        /// </summary>
        bool CanEnableNextButton { get; }

        /// <summary>
        /// Gets a value indicating whether CanShowCloseButton.
        /// </summary>
        bool CanShowCloseButton { get; }

        /// <summary>
        /// Cancels asynchronous.
        /// </summary>
        Task CancelAsync();
    }
}
