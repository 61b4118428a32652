/*
 * Asks the user for a credential for the devices in ViewModelContext and, once it is accepted,
 * exposes it as a SecureString in EnteredCredential. Credential is trimmed on entry and validated
 * asynchronously by the injected input validators against a DeviceValidationContext mapped from
 * the context. OkCommand depends on the first device. If it has the DTLS capability, the text is
 * first tried as a custom key against every device and the success command runs only after that.
 * Otherwise the success command runs directly. The success command stores the SecureString and is
 * joined with the close command.
 */
using AutoMapper;

using Ixdalin.AMCIPConfig.Contracts;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.AMCIPConfig.Core.Properties;
using Ixdalin.AMCIPConfig.Core.Services;
using Ixdalin.AMCIPConfig.Core.Validators;
using Ixdalin.AMCIPConfig.Core.Validators.InputValidators;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    internal sealed class RequestCredentialViewModel : ValidatableViewModel, IRequestCredentialViewModel
    {
        private readonly ICredentialTesterService _testerService;
        private string _credential;

        public RequestCredentialViewModel(
            ICommandManager commandManager,
            IWpfContext wpfContext,
            IMapper mapper,
            ICredentialTesterService testerService,
            ICloseCommand closeCommand,
            ICommandFactory cmdFactory,
            ViewModelContext context,
            IEnumerable<IInputValidator> validators)
            : base(wpfContext, commandManager)
        {
            if (mapper == null)
            {
                throw new ArgumentNullException(nameof(mapper));
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (cmdFactory == null)
            {
                throw new ArgumentNullException(nameof(cmdFactory));
            }

            if (closeCommand == null)
            {
                throw new ArgumentNullException(nameof(closeCommand));
            }

            _testerService = testerService ?? throw new ArgumentNullException(nameof(testerService));

            // The validators are turned into a list once. That list is shared by the Any check
            // below and by every validation run.
            var inputValidators = validators?.ToSafeList() ?? throw new ArgumentNullException(nameof(validators));
            var validationContext = mapper.Map<DeviceValidationContext>(context);

            // Each validation of Credential calls ValidateCredentialAsync with the token supplied
            // by the base class. The validation context is mapped once here and reused.
            RegisterValidator(nameof(Credential), cancellationToken =>
                ValidateCredentialAsync(validationContext, inputValidators, cancellationToken));

            // RequiresDelay is set as soon as any single validator supports custom keys.
            if (inputValidators.Any(x => x.Supports(SubjectType.CustomKey)))
            {
                RequiresDelay = true;
            }

            // Computed once from the device set at construction and not updated afterwards.
            MaxLength = ResolveMaxCredentialLength(context);

            // Enabled only for a non-empty credential that passed validation and is not still
            // being validated. When run, it copies Credential into EnteredCredential as a
            // SecureString.
            var onSuccess = cmdFactory.CreateCompositeCommand(cmdFactory.CreateDelegateCommand(
                      _ => EnteredCredential = Credential.ToSecureString(),
                      _ => IsValid && !IsValidating && !string.IsNullOrEmpty(Credential)),
                  closeCommand);

            // Only the first device's capabilities choose the path, and First throws on an empty
            // device list. For example, a first device with DTLS followed by one without DTLS
            // still gets the testing command.
            OkCommand = context.Devices
                .Select(x => x.Capabilities).First().HasFlag(DeviceCapabilities.DTLS)
                ? cmdFactory.CreateAsyncCommand(
                      o => TestCredentialAsync(context, o, onSuccess),
                      _ =>
                          IsValid && !IsValidating && !string.IsNullOrEmpty(Credential))
                : onSuccess;

            CloseCommand = closeCommand;

            // Both start empty. The setter's null-conditional Trim keeps null as null.
            Credential = null;
            EnteredCredential = null;
        }

        public SecureString EnteredCredential { get; private set; }

        public string Credential
        {
            get => _credential;
            // Surrounding whitespace is removed before the value is stored, so "  abc " is
            // validated and captured as "abc".
            set => SetProperty(ref _credential, value?.Trim());
        }

        public ICommand OkCommand { get; }

        public ICommand CloseCommand { get; }

        public ICommand TestCommand { get; }

        public int MaxLength { get; }

        public override void Dispose()
        {
            base.Dispose();

            var disposableCommands = new[] { CloseCommand, OkCommand };

            foreach (var disposableCommand in disposableCommands.OfType<IDisposable>())
            {
                disposableCommand.Dispose();
            }
        }

        /// <summary>
        /// The custom-key length applies only when every device has DTLS. A single device without
        /// DTLS drops the limit to the legacy password length. All returns true for an empty list,
        /// which gives the custom-key length.
        /// </summary>
        private static int ResolveMaxCredentialLength(ViewModelContext context)
        {
            if (context.Devices.All(x => x.Capabilities.HasFlag(DeviceCapabilities.DTLS)))
            {
                return CustomKeyInputValidator.MaxLength;
            }

            return LegacyPasswordInputValidator.MaxLength;
        }

        /// <summary>
        /// Returns an empty list when the credential is valid, and otherwise a one-element list
        /// with the validator's message. The validators always read the current Credential value.
        /// </summary>
        private async Task<List<string>> ValidateCredentialAsync(
           DeviceValidationContext context,
           IEnumerable<IInputValidator> validators,
           CancellationToken cancellationToken)
        {
            var result = new List<string>();

            var validationResult = await validators
                       .IsValidAsync(context, Credential, cancellationToken).ConfigureAwait(true);

            if (!validationResult.Success)
            {
                result.Add(validationResult.ErrorMessage);
            }

            return result;
        }

        /// <summary>
        /// Tries the credential as a custom key on all devices in parallel. successCommand runs
        /// only if every device accepts the key. IsValidating stays true throughout, which also
        /// disables both OK paths.
        /// </summary>
        private async Task TestCredentialAsync(ViewModelContext context, object o, ICommand successCommand)
        {
            bool success = true;
            IsValidating = true;
            try
            {
                // When the first device lacks DTLS, the method returns here without running
                // successCommand.
                if (!context.Devices
                .Select(x => x.Capabilities).First().HasFlag(DeviceCapabilities.DTLS))
                {
                    return;
                }

                var credential = new Credential(Credential.ToSecureString(), CredentialType.CustomKey);
                var tasks = context.Devices.Select(device => _testerService.TryCredentialAsync(device, credential))
                    .ToList();
                // If any attempt throws, WhenAll rethrows it. The finally block clears
                // IsValidating, and successCommand does not run.
                await Task.WhenAll(tasks).ConfigureAwait(false);
                // The tasks are already complete, so results are read in device order. The first
                // rejection reports one error on Credential and stops the loop.
                foreach (var task in tasks)
                {
                    if (!await task.ConfigureAwait(false))
                    {
                        await ReportErrorAsync(nameof(Credential), Resources.Validation_ErrorMsg_KeyNotValidForDevice)
                            .ConfigureAwait(false);
                        success = false;
                        break;
                    }
                }
            }
            finally
            {
                IsValidating = false;
            }

            if (success)
            {
                // The earlier awaits use ConfigureAwait(false), so the success command is
                // dispatched through WpfContext rather than run on the current thread.
                await WpfContext.InvokeAsync(delegate { successCommand.Execute(o); });
            }
        }
    }
}
