/*
 * Each test builds its own TestProgram and resolves services from it. One test checks which
 * credential types the device validator accepts for each mix of DTLS and custom-key requirement.
 * Another checks that a credential is dropped after its device's key is reset, and a third checks
 * the keys the key provider derives from a stored credential. The last checks that the
 * change-credential view model still marks a device with a custom key when a device without one
 * comes first. Results that arrive in the background are awaited with TestProgram.WaitUntilAsync
 * on a condition.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.AMCIPConfig.Core.Repositories;
using Ixdalin.AMCIPConfig.Core.Services;
using Ixdalin.AMCIPConfig.Core.ViewModels;
using Ixdalin.Net.Amc.Communications;
using Ixdalin.Security.SmartSec.KeyHandling;
using Xunit;

namespace Ixdalin.AMCIPConfig.Core.Tests
{
    /// <summary>
    /// Which credential fits which device, the stored credentials, and the keys the program hands
    /// to the communication library.
    /// </summary>
    public sealed class CredentialRulesTests
    {
        /// <summary>
        /// Exactly 32 digits, so DisplayKey.DeriveKey accepts it; it is also used as the text of
        /// custom keys.
        /// </summary>
        private const string _displayKey = "31415926535897932384626433832795";

        /// <summary>
        /// A FixedKey credential carries no key text; every other type gets the same 32 digits, so
        /// derived keys can be compared with MasterKey and DisplayKey directly.
        /// </summary>
        private static Credential Make(CredentialType type) =>
            type == CredentialType.FixedKey ? new Credential() : new Credential(_displayKey.ToSecureString(), type);

        /// <summary>
        /// Each row lists the accepted types in the order Enum.GetValues gives them, joined by
        /// spaces; a device without DTLS and without a custom-key requirement accepts none, so its
        /// expected text is empty.
        /// </summary>
        [Theory]
        [InlineData(false, false, "")]
        [InlineData(false, true, "LegacyKey")]
        [InlineData(true, false, "DisplayKey FixedKey")]
        [InlineData(true, true, "CustomKey")]
        public void DeviceKind_AcceptsOnlyItsCredentialTypes(bool dtls, bool requiresCustomKey, string accepted)
        {
            using var program = new TestProgram();
            var validator = program.Resolve<IDeviceCredentialValidator>();
            var device = TestDevices.Make(1, capabilities: dtls ? DeviceCapabilities.DTLS : DeviceCapabilities.None, requiresCustomKey: requiresCustomKey);

            var accepting = Enum.GetValues<CredentialType>().Where(type => validator.Validate(device, Make(type)));

            Assert.Equal(accepted, string.Join(" ", accepting));
            // A null credential passes for every device kind, even one that accepts no type.
            Assert.True(validator.Validate(device, null));
        }

        [Fact]
        public async Task CredentialRepository_DropsACredentialTheChangedDeviceNoLongerAccepts()
        {
            using var program = new TestProgram();
            var credentials = program.Resolve<ICredentialRepository>();
            var repository = program.Resolve<IDeviceRepository>();
            var reset = TestDevices.Make(1, capabilities: DeviceCapabilities.DTLS, requiresCustomKey: true);
            var kept = TestDevices.Make(2, capabilities: DeviceCapabilities.DTLS, requiresCustomKey: true);
            await repository.AddAsync(reset, kept);
            await credentials.AddCredentialAsync(reset.Id, Make(CredentialType.CustomKey));
            await credentials.AddCredentialAsync(kept.Id, Make(CredentialType.CustomKey));

            // The test relies on ResetKey making the device no longer accept its CustomKey
            // credential, while kept is left unchanged.
            reset.ResetKey();
            await repository.UpdateAsync(reset, kept);

            // The drop happens after UpdateAsync returns, so the test polls; .Result blocks inside
            // the condition delegate.
            await TestProgram.WaitUntilAsync(() => credentials.GetCredentialAsync(reset.Id).Result == null);
            Assert.NotNull(await credentials.GetCredentialAsync(kept.Id));
        }

        /// <summary>
        /// The last row stores a custom key for a device that was never added to the device
        /// repository, so the provider is expected to find nothing.
        /// </summary>
        [Theory]
        [InlineData(CredentialType.CustomKey, true)]
        [InlineData(CredentialType.DisplayKey, true)]
        [InlineData(null, true)]
        [InlineData(CredentialType.CustomKey, false)]
        public async Task KeyProvider_GivesTheKeyOfTheStoredCredential(CredentialType? type, bool inRepository)
        {
            using var program = new TestProgram();
            var device = TestDevices.Make(1, capabilities: DeviceCapabilities.DTLS);
            if (inRepository)
            {
                await program.Resolve<IDeviceRepository>().AddAsync(device);
            }

            if (type != null)
            {
                await program.Resolve<ICredentialRepository>().AddCredentialAsync(device.Id, Make(type.Value));
            }

            var provider = program.Resolve<IDeviceCommunicationKeyProvider>();
            // Both lookups take the device's end point, while the credential was stored under its
            // Id.
            var (customKey, initialVector) = await provider.GetCustomKeyAsync(device.EndPoint, CancellationToken.None);
            var (provisionKey, useDisplayKey) = await provider.GetProvisionKeyAsync(device.EndPoint, CancellationToken.None);

            // Example: CustomKey with inRepository false gives found null, so both keys are
            // expected null and useDisplayKey true.
            var found = inRepository ? type : null;
            // A found custom key comes back as MasterKey.Derive of its text and a display key as
            // DisplayKey.DeriveKey of its digits; useDisplayKey is false only when a display-key
            // credential was found.
            Assert.Equal(found == CredentialType.CustomKey ? MasterKey.Derive(_displayKey.ToSecureString()) : null, customKey);
            Assert.Null(initialVector);
            Assert.Equal(found == CredentialType.DisplayKey ? DisplayKey.DeriveKey(_displayKey).Key : null, provisionKey);
            Assert.Equal(found != CredentialType.DisplayKey, useDisplayKey);
        }

        /// <summary>
        /// Issue 3, mend 3: a device without a stored credential must not stop the later devices
        /// of the change-key dialog from showing theirs.
        /// </summary>
        [Fact]
        public async Task ChangeCredentialDialog_MarksTheDevicesWithACustomKey_AfterOneWithout()
        {
            using var program = new TestProgram();
            var without = TestDevices.Make(1, capabilities: DeviceCapabilities.DTLS);
            var with = TestDevices.Make(2, capabilities: DeviceCapabilities.DTLS, requiresCustomKey: true);
            await program.Resolve<ICredentialRepository>().AddCredentialAsync(with.Id, Make(CredentialType.CustomKey));

            // The devices reach the view model through a ViewModelContext registered in a child
            // scope, as DialogService does, with the device lacking a credential first.
            using var scope = program.Container.BeginLifetimeScope(b => b.RegisterInstance(new ViewModelContext(new[] { without, with })));
            var viewModel = (ChangeCredentialViewModel)scope.Resolve<IChangeCredentialViewModel>();

            // HasCredential is set in the background, so the test waits for the second device
            // before checking that the first stays false.
            await TestProgram.WaitUntilAsync(() => viewModel.Devices[1].HasCredential);
            Assert.False(viewModel.Devices[0].HasCredential);
        }
    }
}
