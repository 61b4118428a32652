/*
 * Checks whether a credential opens a device by trying to open a secure-access session with it,
 * reporting the outcome as a boolean. A private key provider feeds only the tested credential into
 * the session factory, answering custom-key or provision-key requests by credential type. The
 * public entry checks its arguments and rejects LegacyKey and FixedKey at once, then hands off to
 * the async test. That test bounds the attempt by a configured timeout linked with the caller's
 * token, and turns any exception during the attempt into false.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Configurations;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.Net.Amc.Communications;
using Ixdalin.Net.Amc.Communications.AccessManagement;
using Ixdalin.Security.SmartSec.KeyHandling;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    /// <inheritdoc/>
    internal sealed class CredentialTesterService : ICredentialTesterService
    {
        #region private helper classes

        /// <summary>
        /// Key provider built from one credential, so a session attempt authenticates with exactly
        /// the key under test.
        /// </summary>
        private class TestKeyProvider : IDeviceCommunicationKeyProvider
        {
            private readonly Credential _credential;

            public TestKeyProvider(Credential credential)
            {
                _credential = credential ?? throw new ArgumentNullException(nameof(credential));
            }

            public Task<(byte[] customKey, byte[] customInitialVector)> GetCustomKeyAsync(EndPoint endpoint,
                CancellationToken cancellationToken)
            {
                // Only CustomKey credentials yield a custom key; for other types both values are
                // null, and the initial vector is null in either case.
                if (_credential.CredentialType == CredentialType.CustomKey)
                {
                    return Task.FromResult((customKey: MasterKey.Derive(_credential.UserCredential), customInitialVector: default(byte[])));
                }

                return Task.FromResult((customKey: default(byte[]), customInitialVector: default(byte[])));
            }
            /// <summary>
            /// A DisplayKey credential is turned into a provision key with useDisplayKey false;
            /// every other type returns no key with useDisplayKey true.
            /// </summary>
            public Task<(byte[] provisionKey, bool useDisplayKey)> GetProvisionKeyAsync(EndPoint endPoint, CancellationToken cancellationToken)
            {
                switch (_credential.CredentialType)
                {
                    case CredentialType.DisplayKey:
            
                        var result = DisplayKey.DeriveKey(_credential.UserCredential.FromSecureString());
                        // Derivation reports failure through its Result flag; throwing here makes
                        // the session attempt fail, which PerformTest turns into false.
                        if (!result.Result)
                            throw new InvalidOperationException("Display key derivation failed.");
                        return Task.FromResult((provisionKey: result.Key, useDisplayKey: false));

                }

                return Task.FromResult((provisionKey: default(byte[]), useDisplayKey: true));
            }
        }
        #endregion
        
        private readonly ILogger<CredentialTesterService> _logger;
        private readonly IOptions<AppOptions> _options;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="options"></param>
        public CredentialTesterService(ILogger<CredentialTesterService> logger, IOptions<AppOptions> options)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        #region Implementation of ICredentialTesterService

        /// <inheritdoc/>
        public Task<bool> TryCredentialAsync(Device device, Credential credential, CancellationToken cancellationToken)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            if (credential == null)
                throw new ArgumentNullException(nameof(credential));

            // LegacyKey and FixedKey are refused before any network work. The argument checks throw
            // at once because this method is not async.
            switch (credential.CredentialType)
            {
                case CredentialType.LegacyKey:
                case CredentialType.FixedKey:
                    throw new ArgumentException("The given credential type is not supported", nameof(credential));
            }

            return PerformTest(device, credential, cancellationToken);
        }

        #endregion

        private async Task<bool> PerformTest(Device device, Credential credential, CancellationToken cancellationToken)
        { 
            var factory = new TransparentSecureAccessClientFactory(new TestKeyProvider(credential));
            
            // Checked outside the try, so a token cancelled before the attempt throws
            // OperationCanceledException instead of returning false.
            cancellationToken.ThrowIfCancellationRequested();

            // Authenticate against the server using the provided custom key
            try
            {
                _logger.LogDebug("Testing credential ...");
                // CredentialTestTimeout is taken as seconds; e.g. a value of 10 cancels the
                // session attempt after ten seconds.
                using (var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(_options.Value.CredentialTestTimeout)))
                {
                    // The linked token fires when either the timeout or the caller's token fires,
                    // whichever comes first.
                    using (var joinedCts = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, cancellationToken))
                    {

                        // Opening the session is the whole test; it is disposed at once and
                        // nothing else is sent.
                        using (await factory.CreateClientSessionAsync(device.EndPoint, joinedCts.Token)
                            .ConfigureAwait(false))
                        {
                            _logger.LogDebug("Credential was tested successfully");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged only at debug level because a rejected credential is an expected outcome;
                // a timeout or caller cancellation during the attempt also lands here and gives
                // false.
                _logger.LogDebug(ex, "Credential not valid");
                return false;
            }

            return true;
        }
    }
}
