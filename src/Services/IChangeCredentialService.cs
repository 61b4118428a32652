using System.Threading;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Models;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    /// <summary>
    /// Provides the change credential service.
    /// </summary>
    public interface IChangeCredentialService
    {
        /// <summary>
        /// Changes credential of device asynchronously.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="credential">The <see cref="Credential" />.</param>
        /// <param name="cancellationToken">The token to monitor cancellation requests.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task ChangeCredentialAsync(Device device, Credential credential, CancellationToken cancellationToken = default);

        /// <summary>
        /// Clears credential of device asynchronously.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="cancellationToken">The token to monitor cancellation requests.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task ClearCredentialAsync(Device device, CancellationToken cancellationToken = default);
    }
}
