/*
 * Stores discovered devices in a dictionary keyed by device Id, with an async lock around every
 * read and write except HasDevices and Dispose. Adding, updating and clearing change the
 * dictionary under the lock, then publish a messenger notification after the lock is released.
 * Queries copy their matches into new read-only lists while still holding the lock. The single-id
 * and single-endpoint queries wrap their argument in a one-element array and call the list
 * queries.
 */
using Ixdalin.AMCIPConfig.Contracts.Common;
using Ixdalin.AMCIPConfig.Core.Extensions;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Common;
using Ixdalin.AMCIPConfig.Core.Messages;
using Ixdalin.AMCIPConfig.Core.Models;
using Microsoft.Extensions.Logging;

namespace Ixdalin.AMCIPConfig.Core.Repositories
{
    /// <summary>
    /// Thread-safe repository that maintains the discovered IP devices.
    /// </summary>
    internal sealed class DeviceRepository : IDeviceRepository
    {
        private readonly ILogger<DeviceRepository> _logger;


        /// <summary>
        /// Maps each device Id to the latest Device stored for it, so each Id appears at most once.
        /// </summary>
        private readonly IDictionary<string, Device> _repository;

        /// <summary>
        /// Serializes access to the dictionary across await points, since a plain Dictionary is not
        /// safe for concurrent use.
        /// </summary>
        private readonly AsyncLock _asyncLock;

        private readonly IMessenger _messenger;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceRepository"/> class.
        /// </summary>
        public DeviceRepository(ILogger<DeviceRepository> logger, IMessenger messenger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            _repository = new Dictionary<string, Device>();
            _asyncLock = new AsyncLock();
        }



        /// <inheritdoc cref="IDeviceRepository.HasDevices" />
        public bool HasDevices => _repository.Count > 0;


        /// <summary>
        /// Adds only devices whose Id is not stored yet; a device with an existing Id is skipped
        /// rather than replaced. For example, with A stored, adding A and B stores B only and
        /// publishes a message listing just B.
        /// </summary>
        public async Task AddAsync(params Device[] devices)
        {
            var newDevices = devices?.ToSafeList() ?? throw new ArgumentNullException(nameof(devices));
            var notifyDevices = new List<Device>();

            // An empty array is also rejected with ArgumentNullException, the same as a null one.
            if (newDevices.Count == 0)
            {
                throw new ArgumentNullException(nameof(devices));
            }

            using (await _asyncLock.LockAsync().ConfigureAwait(false))
            {
                // The Where filter is evaluated lazily during the loop. A device added earlier in
                // the same call is therefore already in the dictionary. A second device with that
                // Id in the same call is skipped.
                foreach (var device in newDevices.Where(x => !_repository.ContainsKey(x.Id)))
                {
                    _logger.LogDebug("Adding device: {0}", device);
                    _repository.Add(device.Id, device);
                    notifyDevices.Add(device);
                }
            }

            // Publishing happens outside the lock and only when at least one device was new, so
            // subscribers are not called while the lock is held.
            if (notifyDevices.Count > 0)
            {
                _messenger.Publish(new DevicesAddedMessage(notifyDevices));
            }
        }

        /// <inheritdoc cref="IDeviceRepository.UpdateAsync" />
        public async Task UpdateAsync(params Device[] devices)
        {
            var updatedDevices = devices?.ToSafeList() ?? throw new ArgumentNullException(nameof(devices));
            var notifyDevices = new List<Device>();

            // As in AddAsync, an empty array throws ArgumentNullException.
            if (updatedDevices.Count == 0)
            {
                throw new ArgumentNullException(nameof(devices));
            }

            using (await _asyncLock.LockAsync().ConfigureAwait(false))
            {
                // Only devices with an Id already stored are replaced, and unknown Ids are
                // ignored. If one call holds two devices with the same stored Id, the last one
                // wins and both appear in the change message.
                foreach (var device in updatedDevices.Where(x => _repository.ContainsKey(x.Id)))
                {
                    _logger.LogDebug("Updating device: {0}", device);
                    _repository[device.Id] = device;
                    notifyDevices.Add(device);
                }
                
            }

            // No DevicesChangedMessage is sent when none of the given Ids were stored.
            if (notifyDevices.Count > 0)
            {
                _messenger.Publish(new DevicesChangedMessage(notifyDevices));
            }
        }

        /// <summary>
        /// Clears every device and publishes InvalidateDevicesMessage each time, even when the
        /// repository was already empty.
        /// </summary>
        public async Task RemoveAllAsync()
        {
            using (await _asyncLock.LockAsync().ConfigureAwait(false))
            {
                _repository.Clear();
            }
            _messenger.Publish(new InvalidateDevicesMessage());
        }

        public async Task<IEnumerable<Device>> GetAllAsync()
        {
            using (await _asyncLock.LockAsync().ConfigureAwait(false))
            {
                // Returns a copy, so callers can enumerate it after the lock is released while
                // other calls keep changing the dictionary.
                return _repository.Values.ToList().AsReadOnly();
            }
        }


        /// <inheritdoc cref="IDeviceRepository.QueryAsync(IEnumerable{string})" />
        public async Task<IReadOnlyCollection<Device>> QueryAsync(IEnumerable<string> deviceIds)
        {
            if (deviceIds == null)
            {
                throw new ArgumentNullException(nameof(deviceIds));
            }

            // The input is materialized once, so it is enumerated a single time for both the count
            // check and the lookup loop.
            var devIds = deviceIds.ToList();

            // A non-null but empty sequence throws ArgumentException instead of
            // ArgumentNullException.
            if (devIds.Count == 0)
            {
                throw new ArgumentException("No device identifier was specified", nameof(deviceIds));
            }

            var result = new List<Device>();

            using (await _asyncLock.LockAsync().ConfigureAwait(false))
            {
                foreach (var deviceId in devIds)
                {
                    // Unknown Ids are skipped. The result follows the order of the input, and a
                    // repeated Id yields the same device more than once.
                    if (_repository.TryGetValue(deviceId, out var device))
                    {
                        result.Add(device);
                    }
                }

                return result.ToList().AsReadOnly();
            }
        }

        /// <inheritdoc cref="IDeviceRepository.QueryAsync(IEnumerable{IPEndPoint})" />
        public async Task<IReadOnlyCollection<Device>> QueryAsync(IEnumerable<IPEndPoint> endpoints)
        {
            if (endpoints == null)
            {
                throw new ArgumentNullException(nameof(endpoints));
            }

            var ipEndPoints = endpoints.ToList();

            if (ipEndPoints.Count == 0)
            {
                throw new ArgumentException("No endpoint was specified", nameof(endpoints));
            }

            var result = new List<Device>();

            using (await _asyncLock.LockAsync().ConfigureAwait(false))
            {
                // Devices bound to IPAddress.Any are left out because they cannot be matched by
                // endpoint. Where devices share an endpoint, the first one is kept.
                var mapDevices = _repository
                    .Select(x => x.Value)
                    .Where(x => !Equals(x.EndPoint.Address, IPAddress.Any))
                    .GroupBy(x => x.EndPoint)
                    .ToDictionary(x => x.Key, y => y.First());

                // The lookup map is rebuilt on every call. Matching uses IPEndPoint equality, so
                // both the address and the port must be equal. Endpoints that match nothing are
                // skipped.
                foreach (var endpoint in ipEndPoints)
                {
                    if (mapDevices.TryGetValue(endpoint, out var device))
                    {
                        result.Add(device);
                    }
                }

                return result.ToList().AsReadOnly();
            }
        }

        /// <inheritdoc cref="IDeviceRepository.QueryAsync(string)" />
        public async Task<Device?> QueryAsync(string deviceId)
        {
            // An empty string also throws ArgumentNullException.
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new ArgumentNullException(nameof(deviceId));
            }

            // FirstOrDefault returns null when the Id is not stored.
            return (await QueryAsync(new[] { deviceId }).ConfigureAwait(false)).FirstOrDefault();
        }

        /// <inheritdoc cref="IDeviceRepository.QueryAsync(IPEndPoint)" />
        public async Task<Device?> QueryAsync(IPEndPoint endpoint)
        {
            if (endpoint == null)
            {
                throw new ArgumentNullException(nameof(endpoint));
            }

            // Returns null when no device has this endpoint, or when the only match is bound to
            // IPAddress.Any.
            return (await QueryAsync(new[] { endpoint }).ConfigureAwait(false)).FirstOrDefault();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing,
        /// or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Clears the dictionary without taking the lock, then disposes the lock itself.
            _repository.Clear();
            _asyncLock?.Dispose();
        }
    }
}
