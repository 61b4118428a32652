using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Models;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    /// <summary>
    /// Provides the device upgrade firmware service.
    /// </summary>
    public interface IDeviceUpgradeFirmwareService
    {
        /// <summary>
        /// Upgrades firmware on the device asynchronously.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="firmware">The <see cref="Stream"/> that contains the firmware.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task UpgradeAsync(Device device, Stream firmware, CancellationToken cancellationToken = default);
    }
}
