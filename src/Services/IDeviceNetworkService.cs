using System.Threading;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Models;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    /// <summary>
    /// Provides device network service.
    /// </summary>
    public interface IDeviceNetworkService
    {
        /// <summary>
        /// Updates network settings on the device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="settings"><see cref="NetworkSettings"/>.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task UpdateAsync(Device device, NetworkSettings settings, CancellationToken cancellationToken = default);
    }
}
