using System;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    using Ixdalin.AMCIPConfig.Contracts.Common;
    using Ixdalin.AMCIPConfig.Core.Common;
    using Ixdalin.AMCIPConfig.Core.Extensions;
    using Ixdalin.AMCIPConfig.Core.Messages;
    using Ixdalin.AMCIPConfig.Core.Models;
    using Ixdalin.AMCIPConfig.Core.Validators;
    using Microsoft.Extensions.Logging;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Threading.Tasks;


    /// <summary>
    /// Runs every registered device validator against devices and keeps the validators' per-device
    /// state in step with device added, changed and invalidated messages. All state changes run
    /// under one async lock so message handlers never interleave.
    /// </summary>
    internal class DeviceValidationService : IDeviceValidationService,
        IDisposable,
        IMessageHandler<DevicesAddedMessage>,
        IMessageHandler<DevicesChangedMessage>,
        IMessageHandler<InvalidateDevicesMessage>
    {
        #region Fields

        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILogger<DeviceValidationService> _logger;

        /// <summary>
        /// Messenger
        /// </summary>
        private readonly IMessenger _messenger;

        /// <summary>
        /// Async Lock
        /// </summary>
        private readonly AsyncLock _asyncLock;

        /// <summary>
        /// Device validators
        /// </summary>
        private readonly IEnumerable<IDeviceValidator> _deviceValidators;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceValidationService"/> class.
        /// </summary>
        /// <param name="logger">The logger implementation.</param>
        /// <param name="messenger">The messenger.</param>
        /// <param name="deviceValidators">The device validators.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public DeviceValidationService(
            ILogger<DeviceValidationService> logger, IMessenger messenger, IEnumerable<IDeviceValidator> deviceValidators)
        {
            this._logger = logger
              ?? throw new ArgumentNullException(nameof(logger));

            this._messenger = messenger
              ?? throw new ArgumentNullException(nameof(messenger));

            // The validators are materialized once here, so every call walks the same validator
            // instances in the same order.
            this._deviceValidators = deviceValidators?.ToSafeList()
              ?? throw new ArgumentNullException(nameof(deviceValidators));

            this._asyncLock = new AsyncLock();

            // Register for messages.
            this._messenger.Register<DevicesAddedMessage>(this);
            // Registration happens in the constructor, so messages can arrive as soon as
            // construction ends; Dispose unregisters them.
            this._messenger.Register<DevicesChangedMessage>(this);
            this._messenger.Register<InvalidateDevicesMessage>(this);
        }

        #endregion Constructors

        /// <summary>
        /// Gets the validation errors asynchronously.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>
        /// The task object representing the asynchronous operation. The <see cref="IList{string}"/> parameter of the Task contains validation issues (if any).
        /// </returns>
        ///<exception cref="System.ArgumentNullException"></exception>
        public Task<IList<string>> GetValidationErrorsAsync(Device device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            this._logger.LogDebug("Validating device: {0}", device);

            // A fresh context per call means validators share context only within this one pass
            // over a single device.
            ValidationContext context = new ValidationContext();

            List<string> errors = new List<string>();

            // Unlike the message handlers, this method takes no lock, so it can run at the same
            // time as an add or reset.
            foreach (IDeviceValidator validator in this._deviceValidators)
            {
                DeviceValidationResult result = validator.IsValid(context, device);

                if (!result.Success)
                {
                    this._logger.LogDebug("Device: {0} has issues: {1}", device, result.ErrorMessage);

                    errors.Add(result.ErrorMessage);
                }
            }

            // An immutable list is returned so callers cannot change the collected errors; it is
            // empty when every validator succeeds.
            return Task.FromResult<IList<string>>(errors.ToImmutableList());
        }

        /// <summary>
        /// Handles the passed message asynchronously.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>
        /// A <see cref="Task"/> that represents the asynchronous operation.
        /// </returns>
        ///<exception cref="System.ArgumentNullException"></exception>
        public async Task HandleAsync(DevicesAddedMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // The lock keeps a batch of added devices from interleaving with a change or a reset
            // of the validators.
            using (await this._asyncLock.LockAsync().ConfigureAwait(false))
            {
                foreach (var device in message.Devices)
                {
                    AddDevice(device);
                }
            }
        }

        /// <summary>
        /// Handles the passed message asynchronously.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>
        /// A <see cref="Task"/> that represents the asynchronous operation.
        /// </returns>
        ///<exception cref="System.ArgumentNullException"></exception>
        public async Task HandleAsync(DevicesChangedMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            using (await this._asyncLock.LockAsync().ConfigureAwait(false))
            {
                foreach (var device in message.Devices)
                {
                    // The device's old state is dropped from every validator before it is
                    // validated again, so stale entries from its previous settings do not count
                    // against it twice.
                    RemoveDevice(device);
                    AddDevice(device);
                }
            }
        }

        /// <summary>
        /// Handles the passed message asynchronously.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>
        /// A <see cref="Task"/> that represents the asynchronous operation.
        /// </returns>
        ///<exception cref="System.ArgumentNullException"></exception>
        public Task HandleAsync(InvalidateDevicesMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            return this.ResetAsync();
        }

        #region IDisposable implementation

        /// <summary>
        /// <see cref="IDisposable.Dispose"/>
        /// </summary>
        public void Dispose()
        {
            this._messenger.UnregisterAll(this);
            // Unregistering first stops new messages from reaching a handler that would wait on a
            // disposed lock.
            this._asyncLock.Dispose();
        }

        #endregion IDisposable implementation

        #region Private methods

        /// <summary>
        /// Adds the device.
        /// </summary>
        /// <param name="device">The device.</param>
        private void AddDevice(Device device)
        {
            // Validators record the device as they check it, so this pass both registers the
            // device and finds conflicts with devices already known.
            ValidationContext context = new ValidationContext();

            List<DeviceValidationResult> results = new List<DeviceValidationResult>();

            foreach (IDeviceValidator validator in this._deviceValidators)
            {
                DeviceValidationResult result = validator.IsValid(context, device);

                if (!result.Success)
                {
                    results.Add(result);
                }
            }

            // The set merges devices named by several failing results, so each affected device is
            // published at most once.
            HashSet<Device> problematicDevices = results.SelectMany(x => x.Devices).ToHashSet();
            // A count of 1 or less can only hold the device itself, and the caller publishes that
            // device, so no message is sent.
            if (problematicDevices.Count > 1)
            {
                problematicDevices.Remove(device); // we don't publish the changed device; it will be published by the caller
                this._messenger.Publish(new DeviceIssuesChangedMessage(problematicDevices));
            }
        }

        /// <summary>
        /// Removes the device.
        /// </summary>
        /// <param name="device">The device.</param>
        private void RemoveDevice(Device device)
        {
            foreach (IDeviceValidator validator in this._deviceValidators)
            {
                validator.ResetDevice(device);
            }
        }

        /// <summary>
        /// Resets the device validators.
        /// </summary>
        /// <returns>A <see cref="Task"/> that represents the asynchronous operation.</returns>
        private async Task ResetAsync()
        {
            // Taking the same lock as the add and change handlers keeps a reset from clearing
            // validators partway through a batch.
            using (await this._asyncLock.LockAsync().ConfigureAwait(false))
            {
                foreach (IDeviceValidator validator in this._deviceValidators)
                {
                    validator.Reset();
                }
            }
        }

        #endregion Private methods
    }
}
