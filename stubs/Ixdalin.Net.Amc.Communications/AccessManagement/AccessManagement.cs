// Stand-in for the maker's AMC access management (Ixdalin.Net.Amc.Communications.
// AccessManagement): opening a session is all the core does with it, so it tests whether a
// simulated device admits the key provider's keys. No socket is opened.
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Net.Amc.Communications.AccessManagement
{
    /// <summary>The client of an access session; the core only opens and closes the session.</summary>
    public sealed class TransparentSecureAccessClient
    {
        internal TransparentSecureAccessClient()
        {
        }
    }

    /// <summary>Creates access sessions.</summary>
    public sealed class TransparentSecureAccessClientFactory
    {
        private readonly IDeviceCommunicationKeyProvider _keyProvider;

        /// <summary>A factory that authenticates with the provider's keys.</summary>
        public TransparentSecureAccessClientFactory(IDeviceCommunicationKeyProvider keyProvider)
        {
            _keyProvider = keyProvider ?? throw new ArgumentNullException(nameof(keyProvider));
        }

        /// <summary>Opens an authenticated session to the device at the endpoint.</summary>
        public async Task<IClientSession<TransparentSecureAccessClient>> CreateClientSessionAsync(EndPoint endpoint, CancellationToken cancellationToken)
        {
            await SimulatedDevices.OpenSessionAsync(endpoint, _keyProvider, null, "AccessManagement", cancellationToken)
                .ConfigureAwait(false);
            return new ClientSession<TransparentSecureAccessClient>(new TransparentSecureAccessClient());
        }
    }
}
