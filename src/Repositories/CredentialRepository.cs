/*
 * Keeps device credentials in memory by device id, with every dictionary access done under one
 * async lock. After each add or remove, once the lock is released, it publishes a
 * CredentialChangedMessage. It subscribes to added and changed device messages; for each device
 * named there it rereads the stored credential, has the validator check it, and drops it if
 * rejected.
 */
namespace Ixdalin.AMCIPConfig.Core.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Ixdalin.AMCIPConfig.Contracts.Common;
    using Ixdalin.AMCIPConfig.Core.Common;
    using Ixdalin.AMCIPConfig.Core.Messages;
    using Ixdalin.AMCIPConfig.Core.Models;
    using Ixdalin.AMCIPConfig.Core.Services;
    using Microsoft.Extensions.Logging;

    internal sealed class CredentialRepository : ICredentialRepository, IDisposable, IMessageHandler<DevicesAddedMessage>, IMessageHandler<DevicesChangedMessage>
    {
        private readonly ILogger<CredentialRepository> _logger;
        private readonly IDeviceCredentialValidator _deviceCredentialValidator;
        /// <summary>
        /// Maps a device id to its credential; read and written only while _asyncLock is held,
        /// since Dictionary is not thread-safe.
        /// </summary>
        private readonly IDictionary<string, Credential> _repository;
        private readonly AsyncLock _asyncLock;
        private readonly IMessenger _messenger;

        public CredentialRepository(ILogger<CredentialRepository> logger, IDeviceCredentialValidator deviceCredentialValidator, IMessenger messenger)
        {
            this._logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
            this._deviceCredentialValidator = deviceCredentialValidator ?? throw new System.ArgumentNullException(nameof(deviceCredentialValidator));
            this._messenger = messenger ?? throw new System.ArgumentNullException(nameof(messenger));

            this._repository = new Dictionary<string, Credential>();
            this._asyncLock = new AsyncLock();

            this._messenger.Register<DevicesAddedMessage>(this);
            this._messenger.Register<DevicesChangedMessage>(this);
        }

        public async Task<Credential?> GetCredentialAsync(string? deviceId)
        {
            // An empty id is rejected the same way as null, with ArgumentNullException.
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new System.ArgumentNullException(nameof(deviceId));
            }

            using (await this._asyncLock.LockAsync().ConfigureAwait(false))
            {
                if (this._repository.TryGetValue(deviceId, out Credential? credential))
                {
                    return credential;
                }
            }

            return null;
        }
        public async Task AddCredentialAsync(string? deviceId, Credential credential)
        {
            if (credential is null)
            {
                throw new System.ArgumentNullException(nameof(credential));
            }

            if (string.IsNullOrEmpty(deviceId))
            {
                throw new System.ArgumentNullException(nameof(deviceId));
            }

            using (await this._asyncLock.LockAsync().ConfigureAwait(false))
            {
                this._logger.LogDebug("Updating credential for device with id: {0}", deviceId);

                // The indexer overwrites any credential already stored for the id, so adding twice
                // keeps only the second.
                this._repository[deviceId] = credential;
            }

            // Publishing happens after the lock is released, so a subscriber that calls back into
            // this repository does not wait on the lock held here.
            this._messenger.Publish(new CredentialChangedMessage(deviceId, credential));
        }
        public async Task RemoveCredentialAsync(string? deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new System.ArgumentNullException(nameof(deviceId));
            }

            using (await this._asyncLock.LockAsync().ConfigureAwait(false))
            {
                this._logger.LogDebug("Removing credential for device with id: {0}", deviceId);

                // Remove returns false for an unknown id; that result is ignored, so the change
                // message below is published either way, with a null credential.
                this._repository.Remove(deviceId);
            }

            this._messenger.Publish(new CredentialChangedMessage(deviceId, null));
        }

        public void Dispose()
        {
            this._messenger.UnregisterAll(this);
            this._repository.Clear();
            this._asyncLock?.Dispose();
        }

        public Task HandleAsync(DevicesAddedMessage message)
        {
            this._logger.LogDebug("Received device added message");

            // Devices are validated concurrently; each ValidateAsync takes the lock on its own,
            // and an empty device list gives an already completed task.
            return Task.WhenAll(message.Devices.Select(device => ValidateAsync(device)));
        }

        public Task HandleAsync(DevicesChangedMessage message)
        {
            this._logger.LogDebug("Received device changed message");

            return Task.WhenAll(message.Devices.Select(device => ValidateAsync(device)));
        }

        private async Task ValidateAsync(Device device)
        {
            // Reading through GetCredentialAsync means a device with a null or empty id makes this
            // task fault with ArgumentNullException.
            Credential? credential = await GetCredentialAsync(device.Id).ConfigureAwait(false);
            if (credential is null)
            {
                return;
            }

            // A credential the validator rejects is removed, which also publishes a change message
            // for that device. Only the checked credential is removed, under the lock, so one
            // stored for the device in the meantime stays.
            if (!this._deviceCredentialValidator.Validate(device, credential))
            {
                // The validator ran outside the lock, so the entry may have changed since the
                // read; the lock is taken only for the removal.
                using (await this._asyncLock.LockAsync().ConfigureAwait(false))
                {
                    // The KeyValuePair overload of ICollection.Remove deletes the entry only when
                    // both the id and the stored credential match, comparing credentials with the
                    // default equality comparer.
                    if (!this._repository.Remove(new KeyValuePair<string, Credential>(device.Id, credential)))
                    {
                        return;
                    }
                }

                this._messenger.Publish(new CredentialChangedMessage(device.Id, null));
            }
        }
    }
}
