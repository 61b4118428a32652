using System;
using System.IO;

namespace Ixdalin.AMCIPConfig.Core.Models
{
    /// <summary>Representing firmware dto</summary>
    public sealed class Firmware : IDisposable, ICloneable
    {
        private readonly FirmwareVersion _firmwareVersion;

        public Firmware(string file, FirmwareVersion version, Stream stream)
        {
            if (string.IsNullOrEmpty(file))
                throw new ArgumentNullException(nameof(file));

            _firmwareVersion = version ?? throw new ArgumentNullException(nameof(version));
            // The path is upper-cased, so File and FileName are upper case whatever case the
            // caller's path has.
            File = file.ToUpper();
            Stream = stream ?? throw new ArgumentNullException(nameof(stream));

            FileName = Path.GetFileName(File);
            // Rewinds so readers start at the first byte, and Clone's CopyTo reads the whole
            // stream; the stream must therefore be seekable.
            Stream.Seek(0, SeekOrigin.Begin);
        }

        public string FileName { get; }

        /// <summary>file path of virtual file</summary>
        public string File { get; }

        /// <summary>bootloader and application version</summary>
        public string Version => _firmwareVersion.ToString();

        /// <summary>True if firmware file represents a bootloader version, else its an application version of amc device</summary>
        public bool IsBootloader => _firmwareVersion.Bootloader != null;

        /// <summary>Stream representing firmware file</summary>
        public Stream Stream { get; }

        /// <summary>
        /// Copies the bytes into a new MemoryStream and rewinds the source, so clone and original
        /// can be read and disposed independently.
        /// </summary>
        public object Clone()
        {
            var stream = new MemoryStream();
            Stream.Seek(0, SeekOrigin.Begin);
            Stream.CopyTo(stream);
            Stream.Seek(0, SeekOrigin.Begin);

            return new Firmware(File, _firmwareVersion, stream);
        }

        public void Dispose()
        {
            Stream?.Dispose();
        }
    }
}
