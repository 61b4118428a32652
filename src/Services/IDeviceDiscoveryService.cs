using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    /// <summary>
    /// Provides the device discovery service.
    /// </summary>
    internal interface IDeviceDiscoveryService
    {
        /// <summary>
        /// Discovers the devices asynchronously.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task DiscoverAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Discovers the device asynchronously. Typically used for add device by IPEndPoint scenarios.
        /// </summary>
        /// <param name="endpoint">An <see cref="IPEndPoint" />.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task DiscoverAsync(IPEndPoint endpoint, CancellationToken cancellationToken = default);
    }
}
