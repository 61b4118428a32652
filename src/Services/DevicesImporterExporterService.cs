/*
 * Saves a device list to a JSON file and loads one back, replacing the repository's contents.
 * Serialization uses Newtonsoft.Json with indented output. Private converters write IP addresses,
 * IP endpoints and MAC addresses as strings, and secure strings as masked values. Secrets are
 * masked on export, so an imported file restores a fixed placeholder instead of the real
 * credential.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Security;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Repositories;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CoreModels = Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.AMCIPConfig.Core.Extensions;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    internal class DevicesImporterExporterService : IDevicesImporterExporterService
    {
        private readonly IDeviceRepository _repository;
        /// <summary>
        /// Built once in the constructor and used by both import and export, so both directions
        /// apply the same converters.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSettings;
        private readonly IFileAbstraction _file;

        public DevicesImporterExporterService(IDeviceRepository repository, IFileAbstraction file)
        {
            _jsonSettings = new JsonSerializerSettings {Formatting = Newtonsoft.Json.Formatting.Indented};
            // IPEndPointConverter serializes its address through the serializer, which routes it
            // to this IPAddress converter, so both must be registered.
            _jsonSettings.Converters.Add(new IPAddressConverter());
            _jsonSettings.Converters.Add(new IPEndPointConverter());
            _jsonSettings.Converters.Add(new MacAddressConverter());
            _jsonSettings.Converters.Add(new SecureStringConverter());

            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _file = file ?? throw new ArgumentNullException(nameof(file));
        }

        public async Task ImportAsync(string file)
        {
            // A null or empty path throws ArgumentNullException before any file access.
            if (string.IsNullOrEmpty(file))
            {
                throw new ArgumentNullException(nameof(file));
            }

            var text = await _file.ReadAllTextAsync(file).ConfigureAwait(false);
            // A null read result returns early and leaves the repository unchanged.
            if (text == null)
            {
                return;
            }

            // The repository is cleared only after the file was read and parsed, so a missing,
            // unreadable or malformed file leaves the list as it was. A JSON null or empty array
            // leaves it empty.
            var devices = JsonConvert.DeserializeObject<List<CoreModels.Device>>(text, _jsonSettings);
            await _repository.RemoveAllAsync().ConfigureAwait(false);
            // A JSON null deserializes to a null list, which fails this test the same way an empty
            // list does.
            if (devices?.Count > 0)
            {
                await _repository.AddAsync(devices.ToArray()).ConfigureAwait(false);
            }
        }

        public Task ExportAsync(IEnumerable<CoreModels.Device> devices, string file)
        {
            // A null sequence gives null here and throws; an empty sequence is exported as an
            // empty JSON array.
            var verifiedDevices = devices?.ToSafeList();
            if (verifiedDevices is null)
            {
                throw new ArgumentNullException(nameof(devices));
            }
            if (string.IsNullOrEmpty(file))
            {
                throw new ArgumentNullException(nameof(file));
            }

            // The whole list is serialized in memory and written to the file in one call.
            var text = JsonConvert.SerializeObject(verifiedDevices, _jsonSettings);
            return _file.WriteAllTextAsync(file, text);
        }

        private class IPEndPointConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(IPEndPoint);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var ipEndpoint = (IPEndPoint) value;
                var jsonEndpoint = new JObject();
                jsonEndpoint.Add("Address", JToken.FromObject(ipEndpoint.Address, serializer));
                jsonEndpoint.Add("Port", ipEndpoint.Port);
                jsonEndpoint.WriteTo(writer);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var jsonEndpoint = JObject.Load(reader);
                // The property names come from nameof, so they match exactly the names WriteJson
                // uses.
                var address = jsonEndpoint[nameof(IPEndPoint.Address)].ToObject<IPAddress>(serializer);
                var port = (int) jsonEndpoint[nameof(IPEndPoint.Port)];
                return new IPEndPoint(address, port);
            }
        }

        private class IPAddressConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(IPAddress);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue(value.ToString());
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return IPAddress.Parse((string) reader.Value);
            }
        }

        private class MacAddressConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(PhysicalAddress);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                // PhysicalAddress.ToString gives the bytes as hex digits with no separators, for
                // example "001122334455", a form PhysicalAddress.Parse accepts.
                writer.WriteValue(value.ToString());
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return PhysicalAddress.Parse((string)reader.Value);
            }
        }

        private class SecureStringConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(SecureString);
            }

            /// <summary>
            /// An empty secure string is written as null. A non-empty one becomes sixteen X
            /// characters whatever its length, so the export records only that a secret existed.
            /// </summary>
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var securedValue = value as SecureString;
                if (securedValue != null && securedValue.Length > 0)
                {
                    // Never expose the secured value in plaintext!
                    // Instead, provide something which can be easily identified but does not indicate the actual string.
                    writer.WriteValue(new string('X', 16));
                }
                else
                {
                    writer.WriteNull();
                }
            }

            /// <summary>
            /// A null or empty value reads back as null, as does a non-string token. Any other
            /// string, including the sixteen exported X characters, becomes one fixed placeholder
            /// secure string.
            /// </summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // Return something very obvious for the secured string!
                return string.IsNullOrEmpty(reader.Value as string)
                    ? null
                    : "_/\\_/\\_/\\_/\\_/\\_".ToSecureString();
            }
        }
    }
}
