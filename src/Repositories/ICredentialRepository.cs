using System;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Models;

namespace Ixdalin.AMCIPConfig.Core.Repositories
{
    /// <summary>
    /// Provides access to device credential file storage.
    /// </summary>
    public interface ICredentialRepository : IDisposable
    {
        /// <summary>
        /// Gets <see cref="Credential"/> from <see cref="ICredentialRepository"/> by deviceId.
        /// </summary>
        /// <param name="deviceId">Id of a device whose credential is returned.</param>
        /// <returns>A <see cref="Task"/> resulting in <see cref="Credential"/>.</returns>
        Task<Credential> GetCredentialAsync(string deviceId);

        /// <summary>
        /// Adds <see cref="Credential"/> to <see cref="ICredentialRepository"/> by deviceId.
        /// </summary>
        /// <param name="deviceId">Id of a device for which credential is added.</param>
        /// <param name="credential">Credential to add. If null is passed, then it must call removeCredentialAsync.</param>
        Task AddCredentialAsync(string deviceId, Credential credential);

        /// <summary>
        /// Removes <see cref="Credential"/> from <see cref="ICredentialRepository"/> by deviceId.
        /// </summary>
        /// <param name="deviceId">Id of a device for which credential data is removed</param>
        Task RemoveCredentialAsync(string deviceId);
    }
}
