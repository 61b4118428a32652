// Stand-in for the maker's AMC firmware management (Ixdalin.Net.Amc.Communications.
// FirmwareManagement): reads firmware files, answers a simulated device's versions and downloads
// firmware to it. No socket is opened.
//
// Firmware file format of this stand-in (stubs/sample-firmware.amc is one):
//   an ASCII header line of at most 64 bytes: "AMCFW <version> <payload length>\n",
//   then exactly <payload length> bytes of payload.
// <version> is two or more dot-separated groups of digits, e.g. "01.02.0003" (shown as "1.2.3");
// a version that starts with "00." is a bootloader, any other an application. A stream without
// this header, or with a payload of another length, is refused.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Net.Amc.Communications.FirmwareManagement
{
    /// <summary>A firmware version.</summary>
    public sealed class FirmwareVersion
    {
        internal FirmwareVersion(string version)
        {
            var groups = version?.Split('.');
            if (groups == null || groups.Length < 2 || groups.Any(g => g.Length == 0 || !g.All(char.IsAsciiDigit)))
            {
                throw new FormatException($"'{version}' is not a firmware version.");
            }

            Version = version;
            DisplayVersion = string.Join(".", groups.Select(g => g.TrimStart('0').PadLeft(1, '0')));
        }

        public string Version { get; }

        public string DisplayVersion { get; }
    }

    /// <summary>The bootloader and application versions of a device.</summary>
    public sealed class AmcFirmwareVersion
    {
        internal AmcFirmwareVersion(FirmwareVersion bootloaderVersion, FirmwareVersion applicationVersion)
        {
            BootloaderVersion = bootloaderVersion;
            ApplicationVersion = applicationVersion;
        }

        public FirmwareVersion BootloaderVersion { get; }

        public FirmwareVersion ApplicationVersion { get; }
    }

    /// <summary>What a firmware file says about itself.</summary>
    public sealed class FirmwareMetadata
    {
        internal FirmwareMetadata(FirmwareVersion firmwareVersion)
        {
            FirmwareVersion = firmwareVersion;
        }

        public FirmwareVersion FirmwareVersion { get; }
    }

    /// <summary>
    /// A firmware package read from a stream in the format described at the top of this file.
    /// </summary>
    public sealed class Firmware
    {
        private const string _magic = "AMCFW";
        private const int _maxHeaderLength = 64;

        /// <summary>Reads the firmware from the start of the stream, wherever the stream stands.</summary>
        /// <exception cref="InvalidDataException">The stream holds no firmware.</exception>
        /// <exception cref="FormatException">The header's version is not a version.</exception>
        public Firmware(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            stream.Seek(0, SeekOrigin.Begin);

            var header = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) != '\n')
            {
                if (b < 0 || header.Length == _maxHeaderLength)
                {
                    throw new InvalidDataException("The stream holds no firmware header.");
                }
                header.Append((char)b);
            }

            var fields = header.ToString().Split(' ');
            if (fields.Length != 3 || fields[0] != _magic || !int.TryParse(fields[2], out var length) || length < 0)
            {
                throw new InvalidDataException("The stream holds no firmware header.");
            }

            Payload = new byte[length];
            if (stream.ReadAtLeast(Payload, length, throwOnEndOfStream: false) != length || stream.ReadByte() >= 0)
            {
                throw new InvalidDataException($"The firmware payload is not {length} bytes long.");
            }

            Metadata = new FirmwareMetadata(new FirmwareVersion(fields[1]));
        }

        public FirmwareMetadata Metadata { get; }

        internal byte[] Payload { get; }
    }

    /// <summary>The stages of a firmware download, in order.</summary>
    public enum FirmwareDownloadStage
    {
        Preparing,
        Erasing,
        Transferring,
        Verifying,
        Restarting,
    }

    /// <summary>Progress of a firmware download.</summary>
    public sealed class FirmwareDownloadProgress
    {
        internal FirmwareDownloadProgress(FirmwareDownloadStage stage, double progress)
        {
            Stage = stage;
            Progress = progress;
        }

        public FirmwareDownloadStage Stage { get; }

        public double Progress { get; }
    }

    /// <summary>Reads a device's firmware versions and downloads firmware to it.</summary>
    public sealed class FirmwareClient
    {
        private const int _blockSize = 16;

        private readonly string _serialNumber;
        private readonly IAmcLogger _logger;

        internal FirmwareClient(string serialNumber, IAmcLogger logger)
        {
            _serialNumber = serialNumber;
            _logger = logger;
        }

        /// <summary>The device's bootloader and application versions.</summary>
        public Task<AmcFirmwareVersion> GetCurrentFirmwareVersionAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            _logger?.Log($"Firmware: get firmware version of {_serialNumber}");

            var device = SimulatedDevices.Get(_serialNumber);
            return Task.FromResult(new AmcFirmwareVersion(
                device.BootloaderVersion == null ? null : new FirmwareVersion(device.BootloaderVersion),
                device.ApplicationVersion == null ? null : new FirmwareVersion(device.ApplicationVersion)));
        }

        /// <summary>
        /// Downloads the firmware, reporting each stage with its progress, and then stores its
        /// version as the device's bootloader or application version.
        /// </summary>
        public Task DownloadFirmwareAsync(Firmware firmware, IProgress<FirmwareDownloadProgress> progress, CancellationToken cancellationToken)
        {
            if (firmware == null) throw new ArgumentNullException(nameof(firmware));
            if (progress == null) throw new ArgumentNullException(nameof(progress));
            _logger?.Log($"Firmware: download {firmware.Metadata.FirmwareVersion.Version} to {_serialNumber}");

            void Report(FirmwareDownloadStage stage, double done)
            {
                cancellationToken.ThrowIfCancellationRequested();
                progress.Report(new FirmwareDownloadProgress(stage, done));
            }

            Report(FirmwareDownloadStage.Preparing, 0);
            var flash = new byte[firmware.Payload.Length];
            Report(FirmwareDownloadStage.Preparing, 1);
            Report(FirmwareDownloadStage.Erasing, 0);
            Array.Fill(flash, (byte)0xFF);
            Report(FirmwareDownloadStage.Erasing, 1);
            for (var offset = 0; offset < flash.Length; offset += _blockSize)
            {
                Report(FirmwareDownloadStage.Transferring, (double)offset / flash.Length);
                Array.Copy(firmware.Payload, offset, flash, offset, Math.Min(_blockSize, flash.Length - offset));
            }
            Report(FirmwareDownloadStage.Transferring, 1);
            Report(FirmwareDownloadStage.Verifying, 0);
            if (!flash.AsSpan().SequenceEqual(firmware.Payload))
            {
                throw new InvalidDataException("The transferred firmware does not verify.");
            }
            Report(FirmwareDownloadStage.Verifying, 1);
            Report(FirmwareDownloadStage.Restarting, 0);

            var version = firmware.Metadata.FirmwareVersion.Version;
            SimulatedDevices.Update(_serialNumber, device =>
            {
                if (version.StartsWith("00.", StringComparison.Ordinal))
                {
                    device.BootloaderVersion = version;
                }
                else
                {
                    device.ApplicationVersion = version;
                }
            });
            Report(FirmwareDownloadStage.Restarting, 1);
            return Task.CompletedTask;
        }
    }

    /// <summary>Creates firmware sessions.</summary>
    public sealed class FirmwareClientFactory
    {
        private readonly IAmcLogger _logger;
        private readonly IDeviceCommunicationKeyProvider _keyProvider;

        /// <summary>A factory that logs nothing.</summary>
        public FirmwareClientFactory(IDeviceCommunicationKeyProvider keyProvider)
        {
            _keyProvider = keyProvider ?? throw new ArgumentNullException(nameof(keyProvider));
        }

        /// <summary>A factory that logs each request.</summary>
        public FirmwareClientFactory(IAmcLogger logger, IDeviceCommunicationKeyProvider keyProvider)
            : this(keyProvider)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>Opens an authenticated session to the device at the endpoint.</summary>
        public async Task<IClientSession<FirmwareClient>> CreateClientSessionAsync(EndPoint endpoint, CancellationToken cancellationToken) =>
            new ClientSession<FirmwareClient>(new FirmwareClient(
                await SimulatedDevices.OpenSessionAsync(endpoint, _keyProvider, _logger, "Firmware", cancellationToken).ConfigureAwait(false), _logger));
    }
}
