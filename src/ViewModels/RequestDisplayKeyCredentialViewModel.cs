/*
 * Asks the user for a display key, validates it, and, once it is accepted, exposes it as a
 * SecureString in EnteredCredential. The entered text is trimmed, can be filled from the
 * clipboard, and is checked asynchronously by the injected input validators against a
 * DeviceValidationContext mapped from ViewModelContext. OkCommand always tries the key on every
 * device in the context before it runs the success command. The success command stores the
 * SecureString and is joined with the close command.
 */
using AutoMapper;

using Ixdalin.AMCIPConfig.Contracts;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.AMCIPConfig.Core.Properties;
using Ixdalin.AMCIPConfig.Core.Services;
using Ixdalin.AMCIPConfig.Core.Validators;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    internal class RequestDisplayKeyCredentialViewModel : ValidatableViewModel, IRequestDisplayKeyCredentialViewModel
    {
        private readonly ICredentialTesterService _testerService;
        private string _credential;

        public RequestDisplayKeyCredentialViewModel(
            ICommandManager commandManager,
            IWpfContext wpfContext,
            IMapper mapper,
            ICredentialTesterService testerService,
            ICloseCommand closeCommand,
            ICommandFactory cmdFactory,
            Contracts.Services.IClipboardService clipboardService,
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

            if (clipboardService == null)
            {
                throw new ArgumentNullException(nameof(clipboardService));
            }

            _testerService = testerService ?? throw new ArgumentNullException(nameof(testerService));

            // The validators are turned into a list once and shared by the Any check and by every
            // validation run.
            var inputValidators = (validators?.ToSafeList()) ?? throw new ArgumentNullException(nameof(validators));
            var validationContext = mapper.Map<DeviceValidationContext>(context);

            // RequiresDelay is set as soon as any validator supports display keys.
            if (inputValidators.Any(x => x.Supports(SubjectType.DisplayKey)))
            {
                RequiresDelay = true;
            }

            // Every validation of Credential goes through ValidateCredentialAsync, using the
            // context mapped once above.
            RegisterValidator(nameof(Credential), cancellationToken =>
                ValidateCredentialAsync(validationContext, inputValidators, cancellationToken));

            // Enabled only for a non-empty, validated credential that is not under validation.
            // When run, it copies Credential into EnteredCredential and is composed with
            // closeCommand.
            var onSuccess = cmdFactory.CreateCompositeCommand(cmdFactory.CreateDelegateCommand(
               _ => EnteredCredential = Credential.ToSecureString(),
               _ => IsValid && !IsValidating && !string.IsNullOrEmpty(Credential)),
           closeCommand);

            // There is no capability check here, so every OK runs TestCredentialAsync first. It
            // uses the same enable rule as the success command.
            OkCommand = cmdFactory.CreateAsyncCommand(
                o => TestCredentialAsync(context, o, onSuccess),
                _ =>
                 IsValid && !IsValidating && !string.IsNullOrEmpty(Credential));

            // Goes through the Credential setter, so pasted text is trimmed in the same way as
            // typed input.
            PasteCommand = cmdFactory.CreateDelegateCommand(_ =>
            {
                Credential = clipboardService.Text;
            });

            CloseCommand = closeCommand;

            Credential = null;
            EnteredCredential = null;
        }
        /// <summary>
        /// An empty list means the credential is valid. Otherwise the list holds the single message
        /// of the failed result. After the await, only this local list is touched.
        /// </summary>
        private async Task<List<string>> ValidateCredentialAsync(DeviceValidationContext context, IEnumerable<IInputValidator> validators, CancellationToken cancellationToken)
        {
            var result = new List<string>();

            var validationResult = await validators
                 .IsValidAsync(context, Credential, cancellationToken)
                 .ConfigureAwait(false);

            if (!validationResult.Success)
            {
                result.Add(validationResult.ErrorMessage);
            }
            return result;
        }

        /// <summary>
        /// Tries the credential as a display key on all devices at once. IsValidating stays true
        /// until every attempt has finished, which keeps OkCommand disabled meanwhile.
        /// </summary>
        private async Task TestCredentialAsync(ViewModelContext context, object o, ICommand successCommand)
        {
            bool success = true;
            IsValidating = true;
            try
            {
                var credential = new Credential(Credential.ToSecureString(), CredentialType.DisplayKey);
                var tasks = context.Devices.Select(device => _testerService.TryCredentialAsync(device, credential))
                    .ToList();
                // If any attempt throws, WhenAll rethrows it. The finally block clears
                // IsValidating, and successCommand does not run.
                await Task.WhenAll(tasks).ConfigureAwait(false);
                // Results are read in device order. The first device that rejects the key adds one
                // error to Credential and ends the loop. For example, three devices answering
                // true, false, true produce exactly one error, and nothing is stored.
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
                // The preceding awaits may have left the UI thread, so the store-and-close command
                // is dispatched through WpfContext.
                await WpfContext.InvokeAsync(delegate { successCommand.Execute(o); });
            }
        }

        public SecureString EnteredCredential { get; private set; }

        public string Credential
        {
            get => _credential;
            // Trimming happens here, so "  key " is stored, validated and tested as "key".
            set => SetProperty(ref _credential, value?.Trim());
        }

        public ICommand OkCommand { get; }

        public ICommand CloseCommand { get; }

        public ICommand PasteCommand { get; }

        public override void Dispose()
        {
            base.Dispose();

            // Each listed command is disposed only if it implements IDisposable.
            var disposableCommands = new[] { CloseCommand, OkCommand };

            foreach (var disposableCommand in disposableCommands.OfType<IDisposable>())
            {
                disposableCommand.Dispose();
            }
        }
    }
}
