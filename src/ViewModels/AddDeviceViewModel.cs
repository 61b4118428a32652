/*
 * Drives a dialog where the user enters a device address and port. Each property has an async
 * validator registered with the base class, and each validator delegates to the rules that the
 * validator provider returns for IP addresses or network ports. The OK command first probes the
 * endpoint through the discovery service. Only if that succeeds does it switch to the UI thread
 * and run a composite command that parses the address into the IPAddress property and then closes
 * the dialog. If the probe fails, the error is logged and the dialog stays open.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixdalin.AMCIPConfig.Contracts;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Services;
using Ixdalin.AMCIPConfig.Core.Validators;
using Microsoft.Extensions.Logging;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    internal sealed class AddDeviceViewModel : ValidatableViewModel, IAddDeviceViewModel
    {
        #region Fields

        private string _address;
        private int _port;

        /// <summary>
        /// This composite is not bound to the view. DiscoverDeviceAsync runs it only after a
        /// successful probe, so the parsed address and the close always happen together.
        /// </summary>
        private readonly ICommand _successCommand;

        #endregion Fields

        #region Construction

        public AddDeviceViewModel(ILogger<AddDeviceViewModel> logger,
            ICommandManager commandManager,
            IWpfContext wpfContext,
            ICloseCommand closeCommand,
            ICommandFactory cmdFactory,
            IValidatorProvider validatorProvider,
            IDeviceDiscoveryService deviceDiscoveryService) : base(wpfContext, commandManager)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _validatorProvider = validatorProvider ?? throw new ArgumentNullException(nameof(validatorProvider));
            _deviceDiscoveryService = deviceDiscoveryService ?? throw new ArgumentNullException(nameof(deviceDiscoveryService));

            if (closeCommand is null)
            {
                throw new ArgumentNullException(nameof(closeCommand));
            }

            if (cmdFactory is null)
            {
                throw new ArgumentNullException(nameof(cmdFactory));
            }

            // Each registered delegate returns a list of error messages, and an empty list means
            // the property is valid.
            RegisterValidator(nameof(Address), cancellationToken => ValidateAddressAsync(cancellationToken));
            RegisterValidator(nameof(Port), cancellationToken => ValidatePortAsync(cancellationToken));

            _successCommand = cmdFactory.CreateCompositeCommand(cmdFactory.CreateDelegateCommand(_ =>
            {

                // Runs before the close command in the composite, so IPAddress is already set when
                // the dialog closes.
                IPAddress = IPAddress.Parse(Address);

            }, _ => IsValid && !IsValidating && !string.IsNullOrEmpty(Address)), closeCommand);

            // The OK command has the same enable rule as the success command. Because
            // DiscoverDeviceAsync sets IsValidating while the probe runs, the button is disabled
            // for that time, which blocks a second submission.
            OkCommand = cmdFactory.CreateAsyncCommand(o => DiscoverDeviceAsync(o, CancellationToken.None), _ => IsValid && !IsValidating && !string.IsNullOrEmpty(Address));

            CloseCommand = closeCommand;
            // Default port shown when the dialog opens; setting it validates it at once.
            Port = 10_001;
        }

        #endregion Construction

        #region Properties

        public IPAddress IPAddress { get; private set; }
        public string Address
        {
            get => _address;
            // Surrounding whitespace is stripped before the value is stored and validated, so a
            // pasted address with trailing spaces is treated as the bare address.
            set => SetProperty(ref _address, value?.Trim());
        }

        public int Port
        {
            get => _port;
            set => SetProperty(ref _port, value);
        }

        public ICommand OkCommand { get; }
        public ICommand CloseCommand { get; }

        #endregion Properties

        /// <summary>
        /// Base resources are released first. After that, each command that implements IDisposable
        /// is disposed, including the unbound success command.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            foreach (object cmd in new object[] { CloseCommand, OkCommand, _successCommand })
            {
                if (cmd is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
        }

        #region Validation

        private async Task<List<string>> ValidateAddressAsync(CancellationToken cancellationToken)
        {
            var errors = new List<string>();

            // Empty validation context
            var validationContext = new IPAddressValidationContext((string)null, null);

            // The property is read once, so every validator checks the same snapshot of the
            // address.
            string value = Address;

            ValidationResult addressValidationResult = await ValidateIPAddressAsync(validationContext, value, cancellationToken).ConfigureAwait(true);
            if (!addressValidationResult.Success)
            {
                errors.Add(addressValidationResult.ErrorMessage);
            }

            return errors;
        }

        private async Task<List<string>> ValidatePortAsync(CancellationToken cancellationToken)
        {

            var errors = new List<string>();

            // Empty validation context
            var validationContext = new IPAddressValidationContext((string)null, null);

            // The port validators take strings, so the port is converted first; the default port
            // becomes "10001".
            string value = Port.ToString();

            // Only the first failure message reported by the validator set is added, so this list
            // holds at most one entry.
            ValidationResult portValidationResult = await ValidatePortAddressAsync(validationContext, value, cancellationToken).ConfigureAwait(true);
            if (!portValidationResult.Success)
            {
                errors.Add(portValidationResult.ErrorMessage);
            }

            return errors;
        }


        #endregion Validation

        #region Operations

        /// <summary>
        /// Parsing happens inside the try, so an unparsable address is logged like a failed probe
        /// rather than thrown to the command.
        /// </summary>
        private async Task DiscoverDeviceAsync(object o, CancellationToken cancellationToken)
        {
            try
            {
                IsValidating = true;
                var endPoint = new IPEndPoint(IPAddress.Parse(Address), Port);
                // ConfigureAwait(false) lets the continuation run off the UI thread, which is why
                // the success command is marshalled back through WpfContext.
                await _deviceDiscoveryService.DiscoverAsync(endPoint, cancellationToken).ConfigureAwait(false);
                await WpfContext.InvokeAsync(() =>
                {
                    _successCommand.Execute(o);
                }).ConfigureAwait(false);
            }
            catch(Exception exception)
            {
                // Errors are logged but not shown to the user; the dialog simply remains open for
                // correction or a retry.
                _logger.LogError(exception, "Failed to discover AMC device");
            }
            finally
            {
                // Runs on success and failure alike, so the OK command becomes available again
                // after any outcome.
                IsValidating = false;
            }
        }

        /// <summary>
        /// Every validator the provider returns for IP addresses is run against the raw string.
        /// </summary>
        private Task<ValidationResult> ValidateIPAddressAsync(ValidationContext validationContext, string value, CancellationToken cancellationToken)
        {
            var validators = _validatorProvider.GetValidators(SubjectType.IPAddress);

            return validators.IsValidAsync(validationContext, value, cancellationToken);
        }

        /// <summary>
        /// Same as the address path, but it uses the validators registered for network ports.
        /// </summary>
        private Task<ValidationResult> ValidatePortAddressAsync(ValidationContext validationContext, string value, CancellationToken cancellationToken)
        {
            var validators = _validatorProvider.GetValidators(SubjectType.NetworkPort);

            return validators.IsValidAsync(validationContext, value, cancellationToken);
        }

        #endregion Operations

        #region Fields
        private readonly IDeviceDiscoveryService _deviceDiscoveryService;
        private readonly ILogger<AddDeviceViewModel> _logger;
        private readonly IValidatorProvider _validatorProvider ;

        #endregion Fields

    }
}
