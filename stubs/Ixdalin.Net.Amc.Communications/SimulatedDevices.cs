// Stand-in for the AMC devices on the network: the simulated devices live in a JSON file, read at
// each operation and written back after each change. The path comes from the environment
// variable AMC_DEVICES_FILE, else devices.json beside the program. The file holds an array of
// devices; the fields are those of SimulatedDevice below, in camel case (addresses as text,
// unused addresses 0.0.0.0). Sessions are opened here, as the devices would admit them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Authentication;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Net.Amc.Communications.Discovery;
using Ixdalin.Net.Amc.Communications.NetworkConfiguration;
using Ixdalin.Security.SmartSec.KeyHandling;

namespace Ixdalin.Net.Amc.Communications
{
    /// <summary>One simulated device as the file stores it.</summary>
    internal sealed class SimulatedDevice
    {
        public string SerialNumber { get; set; }
        public string MacAddress { get; set; }
        public string Endpoint { get; set; }
        /// <summary>False for a device that is discovered but admits no session.</summary>
        public bool Answers { get; set; } = true;
        public AmcCapabilities Capabilities { get; set; }
        public NetworkSettings NetworkSettings { get; set; }
        public string LegacyPassword { get; set; }
        public string DisplayKey { get; set; }
        public string CustomKey { get; set; }
        public string BootloaderVersion { get; set; }
        public string ApplicationVersion { get; set; }

        public bool IsAt(EndPoint endpoint) => endpoint switch
        {
            MacEndPoint mac => PhysicalAddress.Parse(MacAddress).Equals(mac.MacAddress),
            IPEndPoint ip => IPEndPoint.Parse(Endpoint).Equals(ip),
            _ => false,
        };
    }

    /// <summary>Reads and writes the simulated devices and opens sessions to them.</summary>
    internal static class SimulatedDevices
    {
        private static readonly object _fileLock = new object();

        private static readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            WriteIndented = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            Converters = { new IPAddressConverter() },
        };

        private static string FilePath =>
            Environment.GetEnvironmentVariable("AMC_DEVICES_FILE") is { Length: > 0 } path
                ? path
                : Path.Combine(AppContext.BaseDirectory, "devices.json");

        /// <summary>Reads all devices from the file.</summary>
        public static List<SimulatedDevice> Load()
        {
            lock (_fileLock)
            {
                return JsonSerializer.Deserialize<List<SimulatedDevice>>(File.ReadAllText(FilePath), _jsonOptions);
            }
        }

        /// <summary>Reads one device by serial number; it must still answer.</summary>
        public static SimulatedDevice Get(string serialNumber) => Find(Load(), serialNumber);

        /// <summary>Applies a change to one device and writes the file back.</summary>
        public static void Update(string serialNumber, Action<SimulatedDevice> change)
        {
            lock (_fileLock)
            {
                var devices = Load();
                change(Find(devices, serialNumber));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(devices, _jsonOptions));
            }
        }

        private static SimulatedDevice Find(List<SimulatedDevice> devices, string serialNumber) =>
            devices.FirstOrDefault(d => d.SerialNumber == serialNumber && d.Answers)
            ?? throw new TimeoutException($"Device {serialNumber} does not answer.");

        /// <summary>
        /// Opens a session to the device at the endpoint and returns its serial number. An unknown
        /// or silent device fails. A secure device with a custom key wants the provider's custom
        /// key; one without wants the provider's provisioning key to match its display key, or
        /// takes its default key when the provider has none and asks for it. Legacy devices admit
        /// any session.
        /// </summary>
        public static async Task<string> OpenSessionAsync(EndPoint endpoint, IDeviceCommunicationKeyProvider keyProvider,
            IAmcLogger logger, string client, CancellationToken cancellationToken)
        {
            if (endpoint == null) throw new ArgumentNullException(nameof(endpoint));
            logger?.Log($"{client}: open session to {endpoint}");
            cancellationToken.ThrowIfCancellationRequested();

            var device = Load().FirstOrDefault(d => d.Answers && d.IsAt(endpoint))
                ?? throw new TimeoutException($"No device answers at {endpoint}.");

            if (!device.Capabilities.UsesSecureCommunicationModel)
            {
                return device.SerialNumber;
            }

            if (device.CustomKey != null)
            {
                var (customKey, _) = await keyProvider.GetCustomKeyAsync(endpoint, cancellationToken).ConfigureAwait(false);
                if (customKey == null || Convert.ToBase64String(customKey) != device.CustomKey)
                {
                    throw new AuthenticationException($"The device at {endpoint} refused the custom key.");
                }
                return device.SerialNumber;
            }

            var (provisionKey, useDisplayKey) = await keyProvider.GetProvisionKeyAsync(endpoint, cancellationToken).ConfigureAwait(false);
            var accepted = provisionKey != null
                ? provisionKey.AsSpan().SequenceEqual(DisplayKey.DeriveKey(device.DisplayKey).Key)
                : useDisplayKey;
            if (!accepted)
            {
                throw new AuthenticationException($"The device at {endpoint} refused the provisioning key.");
            }
            return device.SerialNumber;
        }

        /// <summary>Reads and writes addresses as text.</summary>
        private sealed class IPAddressConverter : JsonConverter<IPAddress>
        {
            public override IPAddress Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
                IPAddress.Parse(reader.GetString());

            public override void Write(Utf8JsonWriter writer, IPAddress value, JsonSerializerOptions options) =>
                writer.WriteStringValue(value.ToString());
        }
    }
}
