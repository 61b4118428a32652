using System.Threading.Tasks;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    /// <summary>
    /// First page of the firmware manager: it only introduces the wizard, so Next is enabled.
    /// </summary>
    internal sealed class FirmwareManagerPageWelcomeViewModel : ViewModel, IFirmwareManagerPageViewModel
    {
        public bool CanEnableNextButton => true;

        public bool CanShowCloseButton => false;

        public Task CancelAsync() => Task.CompletedTask;

        public override void Dispose()
        {
        }
    }
}
