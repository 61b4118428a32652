namespace Ixdalin.AMCIPConfig.Core.Models
{
    /// <summary> Representing amc firmware version info</summary>
    public class FirmwareVersion
    {
        private const string _lcm = "LCM";

        public FirmwareVersion(string bootloader, string application)
        {
            // Strips every "LCM" occurrence before trimming; for example " LCM 1.2 " becomes
            // "1.2". Null input stays null.
            Bootloader = bootloader?.Replace(_lcm, string.Empty).Trim();
            Application = application?.Replace(_lcm, string.Empty).Trim();
        }

        /// <summary>Current bootloader version of device</summary>
        public string Bootloader { get; }

        /// <summary>Current application version of device</summary>
        public string Application { get; }

        /// <summary>
        /// The bootloader version wins when both are set, which is how Firmware.IsBootloader and
        /// Version agree.
        /// </summary>
        public override string ToString() => Bootloader ?? Application ?? string.Empty;
    }
}
