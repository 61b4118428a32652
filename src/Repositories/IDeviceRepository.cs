using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Models;

namespace Ixdalin.AMCIPConfig.Core.Repositories
{
    /// <summary>
    /// Provides access to device file storage.
    /// </summary>
    public interface IDeviceRepository : IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether repository has devices.
        /// </summary>
        bool HasDevices { get; }

        /// <summary>
        /// Adds one or multiple <see cref="Device"/> in to a <see cref="IDeviceRepository"/>.
        /// </summary>
        /// <param name="devices">Devices to add.</param>
        Task AddAsync(params Device[] devices);

        /// <summary>
        /// Updates one or multiple <see cref="Device"/>s in to a IDeviceRepository.
        /// </summary>
        /// <param name="devices">Devices to update.</param>
        Task UpdateAsync(params Device[] devices);

        /// <summary>
        /// Gets all <see cref="Device"/>s from <see cref="IDeviceRepository"/>.
        /// </summary>
        Task<IEnumerable<Device>> GetAllAsync();

        /// <summary>
        /// Removes all <see cref="Device"/>s from <see cref="IDeviceRepository"/>.
        /// </summary>
        Task RemoveAllAsync();

        /// <summary>
        /// Queries the specific <paramref name="endpoints"/> for which device are attached.
        /// </summary>
        /// <param name="endpoints">Endpoints to query.</param>
        Task<IReadOnlyCollection<Device>> QueryAsync(IEnumerable<IPEndPoint> endpoints);

        /// <summary>
        /// Queries the specific <paramref name="endpoint"/> for which device are attached.
        /// </summary>
        /// <param name="endpoint">Endpoint to query.</param>
        /// <returns>Device or null.</returns>
        Task<Device> QueryAsync(IPEndPoint endpoint);

        /// <summary>
        /// Queries devices by id from the data store.
        /// </summary>
        /// <param name="deviceIds">Device ids for which devices should be returned.</param>
        /// <returns>Devices.</returns>
        Task<IReadOnlyCollection<Device>> QueryAsync(IEnumerable<string> deviceIds);

        /// <summary>
        /// Queries a device from the data store.
        /// </summary>
        /// <param name="deviceId">A device id from the data store.</param>
        /// <returns>Device.</returns>
        Task<Device> QueryAsync(string deviceId);
    }
}
