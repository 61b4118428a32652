// Stand-in for the maker's AMC communication library (Ixdalin.Net.Amc.Communications): the
// logger, session, key provider and MAC endpoint types the core uses. The devices behind it are
// simulated from a JSON file (see SimulatedDevices.cs); no socket is opened.
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Net.Amc.Communications
{
    /// <summary>Receives a line for each request a factory built with it makes.</summary>
    public interface IAmcLogger
    {
        /// <summary>Logs one request.</summary>
        void Log(string message);
    }

    /// <summary>An open session to a device; disposing it closes the session.</summary>
    public interface IClientSession<out T> : IDisposable
    {
        /// <summary>The client that talks to the device over this session.</summary>
        T Client { get; }
    }

    /// <summary>Supplies the keys a session to a secure device authenticates with.</summary>
    public interface IDeviceCommunicationKeyProvider
    {
        /// <summary>The custom key (derived master key) of the device at the endpoint, or null.</summary>
        Task<(byte[] customKey, byte[] customInitialVector)> GetCustomKeyAsync(EndPoint endpoint, CancellationToken cancellationToken);

        /// <summary>
        /// The provisioning key (derived from the display key) of the device at the endpoint; a
        /// null key with <c>useDisplayKey</c> true asks for the device's default key.
        /// </summary>
        Task<(byte[] provisionKey, bool useDisplayKey)> GetProvisionKeyAsync(EndPoint endPoint, CancellationToken cancellationToken);
    }

    /// <summary>Addresses a device by its MAC address, for devices without a usable IP address.</summary>
    public sealed class MacEndPoint : EndPoint
    {
        /// <summary>Creates the endpoint of the device with the given MAC address.</summary>
        public MacEndPoint(PhysicalAddress macAddress)
        {
            MacAddress = macAddress ?? throw new ArgumentNullException(nameof(macAddress));
        }

        internal PhysicalAddress MacAddress { get; }

        /// <inheritdoc/>
        public override string ToString() => MacAddress.ToString();
    }

    /// <summary>A session that holds its client; there is no connection to close.</summary>
    internal sealed class ClientSession<T> : IClientSession<T>
    {
        public ClientSession(T client)
        {
            Client = client;
        }

        public T Client { get; }

        public void Dispose()
        {
        }
    }
}
