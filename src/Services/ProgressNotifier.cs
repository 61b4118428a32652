namespace Ixdalin.AMCIPConfig.Core.Services
{
    using Ixdalin.AMCIPConfig.Core.Common;
    using Ixdalin.AMCIPConfig.Core.Messages;
    using Ixdalin.AMCIPConfig.Core.Models;
    using Ixdalin.Net.Amc.Communications.FirmwareManagement;
    using Microsoft.Extensions.Logging;
    using System;
    using System.Linq;

    /// <summary>
    /// Progress notifier.
    /// Implements the <see cref="IProgressNotifier" />
    /// </summary>
    /// <seealso cref="IProgressNotifier" />
    /// <seealso cref="IProgress{FirmwareDownloadProgress}" />
    internal sealed class ProgressNotifier : IProgressNotifier, IProgress<FirmwareDownloadProgress>
    {
        #region Fields

        /// <summary>
        /// The logger
        /// </summary>
        private readonly ILogger<ProgressNotifier> _logger;

        /// <summary>
        /// The messenger
        /// </summary>
        private readonly IMessenger _messenger;

        /// <summary>
        /// The minimum progress stage
        /// </summary>
        private readonly int _minStage;

        /// <summary>
        /// The number of progress stages
        /// </summary>
        private readonly int _numStages;

        /// <summary>
        /// The device
        /// </summary>
        private readonly Device _device;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressNotifier"/> class.
        /// </summary>
        /// <param name="logger">The logger implementation.</param>
        /// <param name="messenger">The messenger.</param>
        /// <param name="device">The device.</param>
        /// <exception cref="System.ArgumentNullException">
        /// logger
        /// or
        /// messenger
        /// or
        /// device
        /// </exception>
        public ProgressNotifier(
            ILogger<ProgressNotifier> logger, IMessenger messenger, Device device)
        {
            this._logger = logger
              ?? throw new ArgumentNullException(nameof(logger));

            this._device = device
                ?? throw new ArgumentNullException(nameof(device));

            this._messenger = messenger
                ?? throw new ArgumentNullException(nameof(messenger));

            // Stage values are taken relative to the lowest enum value, so the first stage reports
            // index 0 whatever its numeric value.
            this._minStage = (int)Enum.GetValues(typeof(FirmwareDownloadStage)).Cast<FirmwareDownloadStage>().Min();
            // This is the span from lowest to highest stage; for stages numbered 0 to 4 the count
            // is 4, and the last stage reports index 4 of 4.
            this._numStages = (int)Enum.GetValues(typeof(FirmwareDownloadStage)).Cast<FirmwareDownloadStage>().Max() - this._minStage;
        }

        #endregion Constructors

        /// <summary>
        /// Reports the specified progress update.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentNullException">value.</exception>
        public void Report(FirmwareDownloadProgress value)
        {
            if (value is null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            string stage = value.Stage.ToString();
            // Progress arrives as a fraction and is sent as a whole percent, so 0.375 becomes 37;
            // NaN, meaning no progress is known, becomes 0.
            int progress = double.IsNaN(value.Progress) ? 0 : (int)(value.Progress * 100);

            var message = new FirmwareUpgradeProgressMessage(this._device, stage, (int)value.Stage - this._minStage,
                this._numStages, progress, null);

            this._messenger.Publish(message);
        }

        /// <summary>
        /// Reports the failure of the given exception.
        /// </summary>
        /// <param name="exc">The exc.</param>
        /// <exception cref="System.ArgumentNullException">exc.</exception>
        public void ReportFailed(Exception exc)
        {
            if (exc is null)
            {
                throw new ArgumentNullException(nameof(exc));
            }

            this._logger.LogDebug("Received firmware upgrade failed for device: {0}", this._device);

            const string stageFailed = "Failed";
            // The index -1 lies outside the range of every real stage, so receivers can tell a
            // failure from progress.
            const int indexFailed = -1;

            var message = new FirmwareUpgradeProgressMessage(
                this._device, stageFailed, indexFailed, this._numStages, 0, exc);

            this._messenger.Publish(message);
        }
    }
}
