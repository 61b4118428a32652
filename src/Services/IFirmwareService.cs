using System.Threading;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Models;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    /// <summary>
    /// Provides firmware service.
    /// </summary>
    public interface IFirmwareService
    {
        /// <summary>
        /// Gets <see cref="Firmware"/> from file asynchronously.
        /// </summary>
        /// <param name="file">The firmware file.</param>
        Task<Firmware> GetFirmwareFromFileAsync(string file);

        /// <summary>
        /// Gets <see cref="FirmwareVersion" /> asynchronously.
        /// </summary>
        /// <param name="device">The <see cref="Device"/>.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task<FirmwareVersion> GetFirmwareVersionAsync(Device device, CancellationToken cancellationToken = default);
    }
}
