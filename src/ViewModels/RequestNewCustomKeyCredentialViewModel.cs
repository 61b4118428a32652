/*
 * Drives a dialog where a new custom key is typed twice. Both entries are trimmed, and each change
 * triggers the base class's validation for that property. The injected input validators run
 * against a device context flagged as a new credential. Each entry also gets a mismatch error when
 * the other entry is non-empty and differs. OkCommand stores CredentialA as a SecureString and is
 * combined with CloseCommand. Changes to CredentialA also start a background strength estimate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using Ixdalin.AMCIPConfig.Contracts;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.AMCIPConfig.Core.Properties;
using Ixdalin.AMCIPConfig.Core.Services;
using Ixdalin.AMCIPConfig.Core.Validators;
using Ixdalin.AMCIPConfig.Core.Validators.InputValidators;
using Ixdalin.Security.SmartSec.KeyHandling;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    internal sealed class RequestNewCustomKeyCredentialViewModel : ValidatableViewModel,
        IRequestNewCustomKeyCredentialViewModel
    {
        private readonly IPasswordAssessor _passwordAssessor;
        private string _credentialA;
        private string _credentialB;
        private PasswordStrengthLevel _credentialStrength;

        public RequestNewCustomKeyCredentialViewModel(ICommandManager commandManager, IWpfContext wpfContext, IMapper mapper, ICloseCommand closeCommand, ICommandFactory cmdFactory, IPasswordAssessor passwordAssessor, ViewModelContext context, IEnumerable<IInputValidator> validators) : base(wpfContext, commandManager)
        {
            mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            context = context ?? throw new ArgumentNullException(nameof(context));
            cmdFactory = cmdFactory ?? throw new ArgumentNullException(nameof(cmdFactory));
            _passwordAssessor = passwordAssessor ?? throw new ArgumentNullException(nameof(passwordAssessor));

            // The list is built once, and both registered validation functions share it together
            // with the single validationContext built below.
            var inputValidators = validators?.ToSafeList()
                                  ?? throw new ArgumentNullException(nameof(validators));

            // The context is built from the view model context by the mapper and flagged as a new
            // credential before any validation can run, since validators start only on property
            // changes.
            var validationContext = mapper.Map<DeviceValidationContext>(context);
            
            validationContext.IsNewCredential = true;

            // The keys are the property names, so the base class's PropertyChanged handler runs
            // ValidateCredentialAAsync whenever CredentialA changes, and likewise for CredentialB.
            RegisterValidator("CredentialA",
                cancellationToken => ValidateCredentialAAsync(validationContext, inputValidators,
                    cancellationToken));
            RegisterValidator("CredentialB",
                cancellationToken => ValidateCredentialBAsync(validationContext, inputValidators,
                    cancellationToken));

            // Exposes the same 8192 limit that the custom key validator enforces, so the view can
            // cap the input length.
            MaxLength = CustomKeyInputValidator.MaxLength;
            CloseCommand = closeCommand ?? throw new ArgumentNullException(nameof(closeCommand));
            // Can-execute gate: "key1" and "key1", with no errors and no validation pending,
            // enable the command, while "key1" and "key2" disable it. The base class refreshes
            // command state on every property change.
            OkCommand = cmdFactory.CreateCompositeCommand(cmdFactory.CreateDelegateCommand(_ =>
                    EnteredCredential = CredentialA.ToSecureString(),
                _ => IsValid && !IsValidating
                     && !string.IsNullOrEmpty(CredentialA)
                     && !string.IsNullOrEmpty(CredentialB)
                     && Equals(CredentialA, CredentialB)
            ), CloseCommand);

            // Only CredentialA drives the strength estimate, and the estimate task is not awaited.
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(CredentialA))
                {
                    EstimateStrengthAsync().FireAndForgetSafeAsync();
                }
            };

            // The fields already hold null, so these raise no PropertyChanged; the first validation
            // pass and strength estimate start with the first entry.
            CredentialA = null;
            CredentialB = null;
            EnteredCredential = null;

            // True when at least one device carries the DTLS capability flag.
            ShouldShowStrength = context.Devices.Any(d => d.Capabilities.HasFlag(DeviceCapabilities.DTLS));
        }

        private async Task EstimateStrengthAsync()
        {
            // The entry is captured before awaiting so the comparison afterwards can tell whether
            // it changed in the meantime. A null entry rates Weak without asking the assessor.
            var credential = CredentialA;
            if (credential != null)
            {
                var strength = await _passwordAssessor.EstimatePasswordStrengthAsync(credential);

                // An estimate that finishes after the entry changed again is dropped.
                if (credential == CredentialA)
                {
                    CredentialStrength = strength;
                }
            }
            else
            {
                CredentialStrength = PasswordStrengthLevel.Weak;
            }
        }

        #region IRequestNewCustomKeyCredentialViewModel

        public SecureString EnteredCredential { get; private set; }

        public string CredentialA
        {
            get => _credentialA;
            // Because of trimming, " key1 " and "key1" are stored alike, so surrounding spaces
            // affect neither validation, matching nor the stored credential.
            set => SetProperty(ref _credentialA, value?.Trim());
        }

        public string CredentialB
        {
            get => _credentialB;
            set => SetProperty(ref _credentialB, value?.Trim());
        }

        public ICommand OkCommand { get; }

        public ICommand CloseCommand { get; }

        public int MaxLength { get; }

        public PasswordStrengthLevel CredentialStrength
        {
            get => _credentialStrength;
            private set => SetProperty(ref _credentialStrength, value);
        }

        public bool ShouldShowStrength { get; }

        #endregion //IRequestNewCustomKeyCredentialViewModel

        public override void Dispose()
        {
            base.Dispose();

            // Only commands that implement IDisposable are disposed, and the type test also skips
            // nulls.
            var commands = new ICommand[] {CloseCommand, OkCommand}.Where(c => c is IDisposable);
            foreach (var command in commands)
            {
                ((IDisposable) command)?.Dispose();
            }
        }

        /// <summary>
        /// Runs the validators on CredentialA, then cross-checks it with CredentialB. When the
        /// entries now match but CredentialB still holds errors, A's stored errors are removed, and
        /// a PropertyChanged for CredentialB makes the base class revalidate B. Example: A is "abc"
        /// and B is "abd", and both carry mismatch errors. Changing A to "abd" reruns B, and B's
        /// mismatch error then clears.
        /// </summary>
        private async Task<List<string>> ValidateCredentialAAsync(DeviceValidationContext context,
            IEnumerable<IInputValidator> validators, CancellationToken cancellationToken)
        {
            var errors = new List<string>();

            var validationResultCredA = await validators.IsValidAsync(context, CredentialA, cancellationToken);

            if (!validationResultCredA.Success)
            {
                errors.Add(validationResultCredA.ErrorMessage);
            }

            if (!string.IsNullOrEmpty(CredentialB) && !Equals(CredentialA, CredentialB))
            {
                errors.Add(Resources.Validation_ErrorMsg_CredentialsDoNotMatch);
            }
            else if (!string.IsNullOrEmpty(CredentialB) && Equals(CredentialA, CredentialB) &&
                     GetNumErrors(nameof(CredentialB)) > 0)
            {
                RemoveErrors(nameof(CredentialA));
                RaisePropertyChanged(nameof(CredentialB));
            }

            return errors;
        }

        /// <summary>
        /// Mirrors ValidateCredentialAAsync with the roles swapped, so a fix made in either entry
        /// clears the mismatch error on the other.
        /// </summary>
        private async Task<List<string>> ValidateCredentialBAsync(DeviceValidationContext context,
            IEnumerable<IInputValidator> validators, CancellationToken cancellationToken)
        {
            var errors = new List<string>();

            var validationResultCredB = await validators.IsValidAsync(context, CredentialB, cancellationToken);

            if (!validationResultCredB.Success)
            {
                errors.Add(validationResultCredB.ErrorMessage);
            }

            if (!string.IsNullOrEmpty(CredentialA) && !Equals(CredentialA, CredentialB))
            {
                errors.Add(Resources.Validation_ErrorMsg_CredentialsDoNotMatch);
            }
            else if (!string.IsNullOrEmpty(CredentialA) && Equals(CredentialA, CredentialB) &&
                     GetNumErrors(nameof(CredentialA)) > 0)
            {
                RemoveErrors(nameof(CredentialB));
                RaisePropertyChanged(nameof(CredentialA));
            }

            return errors;
        }
    }
}
