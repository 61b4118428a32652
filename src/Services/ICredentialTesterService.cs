using System.Threading;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Models;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    /// <summary>
    /// Provides the credential tester service.
    /// </summary>
    public interface ICredentialTesterService
    {
        /// <summary>
        /// Checks whether a credential works.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="credential">The <see cref="Credential" />.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>True, works, false otherwise.</returns>
        Task<bool> TryCredentialAsync(Device device, Credential credential, CancellationToken cancellationToken = default);
    }
}
