namespace Ixdalin.AMCIPConfig.Core.Services
{
    using AutoMapper;
    using Ixdalin.AMCIPConfig.Core.Configurations;
    using Ixdalin.AMCIPConfig.Core.Models;
    using Ixdalin.Net.Amc.Communications;
    using Ixdalin.Net.Amc.Communications.FirmwareManagement;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Options;
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Firmware = Ixdalin.AMCIPConfig.Core.Models.Firmware;
    using FirmwareVersion = Ixdalin.AMCIPConfig.Core.Models.FirmwareVersion;

    /// <summary>
    /// FirmwareService Class.
    /// </summary>
    internal sealed class FirmwareService : IFirmwareService
    {
        #region Fields

        /// <summary>
        /// The logger
        /// </summary>
        private readonly ILogger<FirmwareService> _logger;

        /// <summary>
        /// The key provider
        /// </summary>
        private readonly IDeviceCommunicationKeyProvider _keyProvider;

        /// <summary>
        /// The options
        /// </summary>
        private readonly IOptions<AppOptions> _options;

        /// <summary>
        /// The mapper
        /// </summary>
        private readonly IMapper _mapper;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FirmwareService"/> class.
        /// </summary>
        /// <param name="logger">The logger implementation.</param>
        /// <param name="mapper">The mapper.</param>
        /// <param name="keyProvider">The key provider.</param>
        /// <param name="options">The options.</param>
        /// <exception cref="System.ArgumentNullException">
        /// logger
        /// or
        /// keyProvider
        /// </exception>
        public FirmwareService(
            ILogger<FirmwareService> logger, IMapper mapper, IDeviceCommunicationKeyProvider keyProvider, IOptions<AppOptions> options)
        {
            this._logger = logger ?? throw new ArgumentNullException(nameof(logger));

            this._mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));

            this._keyProvider = keyProvider ?? throw new ArgumentNullException(nameof(keyProvider));

            this._options = options ?? throw new ArgumentNullException(nameof(options));
        }

        #endregion Constructors

        /// <summary>
        /// Gets the firmware from the file asynchronously.
        /// </summary>
        /// <param name="file">The file path.</param>
        /// <returns>
        /// A running task representing the asynchronous operation. The <see cref="Firmware"/> parameter of the Task contains the firmware loaded.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">file.</exception>
        public Task<Firmware> GetFirmwareFromFileAsync(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                throw new ArgumentNullException(nameof(file));
            }

            this._logger.LogDebug("Parsing firmware: {0}", file);

            (FirmwareVersion firmwareVersion, Stream stream) = GetFirmwareVersion(file);

            return Task.FromResult(new Firmware(file, firmwareVersion, stream));
        }

        /// <summary>
        /// Gets the firmware version of the device asynchronously.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// The task object representing the asynchronous operation. The <see cref="FirmwareVersion"/> parameter of the Task contains the firmware version.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">device.</exception>
        public async Task<FirmwareVersion?> GetFirmwareVersionAsync(Device device, CancellationToken cancellationToken)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            // The session is created before the try block, so a failure to connect is thrown to
            // the caller and not turned into a null result.
            using (var session = await new FirmwareClientFactory(this._keyProvider).CreateClientSessionAsync(device.EndPoint, cancellationToken).ConfigureAwait(false))
            {
                try
                {
                    // The call ends at whichever comes first, the configured timeout in seconds or
                    // the caller's cancellation; for example a timeout of 10 cancels after 10
                    // seconds even if the caller never cancels.
                    using (var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(this._options.Value.FirmwareVersionRetrievalTimeout)))
                    using (var joinedCts = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, cancellationToken))
                    {
                        AmcFirmwareVersion? firmwareVersion = await session.Client.GetCurrentFirmwareVersionAsync(joinedCts.Token).ConfigureAwait(false);

                        // A device that reports no version gives null, the same result as a failed
                        // request.
                        return firmwareVersion is null ? null : this._mapper.Map<FirmwareVersion>(firmwareVersion);
                    }
                }
                catch (Exception e)
                {
                    // Every error during the version request, timeouts included, is logged and
                    // reported as null.
                    this._logger.LogError(e, "Failed to retrieve firmware version");
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the firmware version.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>The firmware version.</returns>
        private (FirmwareVersion, Stream) GetFirmwareVersion(string file)
        {
            try
            {
                using (var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    // The file is copied into memory so the file handle can be closed at the end
                    // of the using block while the returned stream stays readable.
                    MemoryStream memoryStream = new MemoryStream();
                    fileStream.CopyTo(memoryStream);
                    memoryStream.Seek(0, SeekOrigin.Begin);

                    var firmware = new Ixdalin.Net.Amc.Communications.FirmwareManagement.Firmware(memoryStream);

                    var firmwareVersion = this._mapper.Map<FirmwareVersion>(firmware.Metadata.FirmwareVersion);

                    // Reading the metadata moved the stream position, so it is rewound to give the
                    // caller the firmware from its first byte.
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    return (firmwareVersion, memoryStream);
                }
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "Failed to extract version from file: {0}", file);
                // The error is rethrown after logging, so a file that cannot be read or parsed
                // fails the whole call.
                throw;
            }
        }
    }
}
