/*
 * Editable, validated form of a device's network settings, with every value held as text so that
 * invalid input can be kept and flagged. The constructor registers one async rule per validated
 * property and applies them to this model; each rule returns null for valid input or an error
 * message. The rules ask the validator provider for the validators of a subject type and run them
 * with a context that may carry the subnet mask and static address, so the address checks depend
 * on one another. The DHCP, gateway and mask rules raise change notifications for the dependent
 * properties so that their rules run again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Contracts.Common;
using Ixdalin.AMCIPConfig.Contracts.Common.Rules;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Services;
using Ixdalin.AMCIPConfig.Core.Validators;

namespace Ixdalin.AMCIPConfig.Core.Models
{
    internal sealed class NetworkSettingsDeviceModel : NotifyDataErrorInfo<NetworkSettingsDeviceModel>
    {
        private readonly IValidatorProvider _validatorProvider;
        private string _name;
        private string _staticAddress;
        private bool _useDhcp;
        private string _port;
        private bool _useGateway;
        private string _subnetMask;
        private string _gatewayAddress;
        private string _serialNo;
        private string _macAddress;

        public NetworkSettingsDeviceModel(IValidatorProvider validatorProvider)
        {
            _validatorProvider = validatorProvider ?? throw new ArgumentNullException(nameof(validatorProvider));

            // Rules are keyed by property name; SerialNo and MacAddress get no rule and are not
            // validated here.
            Rules.Add(new AsyncDelegateRule<NetworkSettingsDeviceModel>(nameof(Hostname), ValidateHostnameAsync));
            Rules.Add(new AsyncDelegateRule<NetworkSettingsDeviceModel>(nameof(StaticAddress), ValidateStaticAddressAsync));
            Rules.Add(new AsyncDelegateRule<NetworkSettingsDeviceModel>(nameof(Port), ValidatePortAsync));
            Rules.Add(new AsyncDelegateRule<NetworkSettingsDeviceModel>(nameof(GatewayAddress), ValidateGatewayAddressAsync));
            Rules.Add(new AsyncDelegateRule<NetworkSettingsDeviceModel>(nameof(SubnetMask), ValidateSubnetMaskAsync));
            Rules.Add(new AsyncDelegateRule<NetworkSettingsDeviceModel>(nameof(UseDHCP), ValidateUseDhcpAsync));
            Rules.Add(new AsyncDelegateRule<NetworkSettingsDeviceModel>(nameof(UseGateway), ValidateUseGatewayAsync));

            Rules.Apply(this);
        }

        public string Hostname
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string SerialNo
        {
            get => _serialNo;
            set => SetProperty(ref _serialNo, value);
        }

        public string MacAddress
        {
            get => _macAddress;
            set => SetProperty(ref _macAddress, value);
        }

        public bool UseDHCP
        {
            get => _useDhcp;
            set => SetProperty(ref _useDhcp, value);
        }

        public string StaticAddress
        {
            get => _staticAddress;
            set => SetProperty(ref _staticAddress, value);
        }

        public string Port
        {
            get => _port;
            set => SetProperty(ref _port, value);
        }

        public bool UseGateway
        {
            get => _useGateway;
            set => SetProperty(ref _useGateway, value);
        }

        public string SubnetMask
        {
            get => _subnetMask ?? "255.255.255.0";
            set => SetProperty(ref _subnetMask, value);
        }

        public string GatewayAddress
        {
            get => _gatewayAddress;
            set => SetProperty(ref _gatewayAddress, value);
        }

        #region Validate helpers

        private async Task<string> ValidateHostnameAsync(NetworkSettingsDeviceModel networkSettings)
        {
            var validationContext = new ValidationContext();
            // ConfigureAwait(true) resumes on the captured context after the validators finish.
            var result = await ValidateHostnameAsync(validationContext, networkSettings.Hostname, CancellationToken.None).ConfigureAwait(true);

            // A failed result is turned into its error message, while success yields null.
            return result.Success ? null : result.ErrorMessage;
        }

        private async Task<string> ValidateStaticAddressAsync(NetworkSettingsDeviceModel networkSettings)
        {
            // With DHCP on, the static address is unused, so any text in it passes.
            if (UseDHCP)
                return null;

            // The gateway is validated against the static address, so a new static address makes
            // the gateway rule run again.
            RaisePropertyChanged(nameof(GatewayAddress));

            // With a gateway, the static address is checked against the mask; without one, the
            // context carries nothing extra.
            var validationContext = UseGateway && SubnetMask != null
                ? new IPAddressValidationContext(networkSettings.SubnetMask)
                : new IPAddressValidationContext();

            var result = await ValidateIPAddressAsync(validationContext, networkSettings.StaticAddress, CancellationToken.None).ConfigureAwait(true);

            return result.Success ? null : result.ErrorMessage;
        }

        private async Task<string> ValidatePortAsync(NetworkSettingsDeviceModel networkSettings)
        {
            // The port is checked without any extra context data.
            var validationContext = new ValidationContext();
            var result = await ValidatePortAddressAsync(validationContext, networkSettings.Port, CancellationToken.None).ConfigureAwait(true);

            return result.Success ? null : result.ErrorMessage;
        }

        private async Task<string> ValidateSubnetMaskAsync(NetworkSettingsDeviceModel networkSettings)
        {
            // The static address and the gateway are checked against the mask, so they are
            // revalidated whenever the mask changes.
            RaisePropertyChanged(nameof(StaticAddress));
            RaisePropertyChanged(nameof(GatewayAddress));

            // Without a gateway the mask is not used and is not validated, though the
            // notifications above still fire.
            if (!networkSettings.UseGateway)
                return null;

            // The mask check uses an empty IP context; the mask itself is the value under test.
            var validationContext = new IPAddressValidationContext();
            var result = await ValidateIPMaskAsync(validationContext, networkSettings.SubnetMask, CancellationToken.None).ConfigureAwait(true);

            return result.Success ? null : result.ErrorMessage;
        }

        private async Task<string> ValidateGatewayAddressAsync(NetworkSettingsDeviceModel networkSettings)
        {
            // Without a gateway, any gateway text passes.
            if (!networkSettings.UseGateway)
                return null;

            // Under DHCP the static address is not known, so the gateway is checked against the
            // mask alone; otherwise the static address is passed as well.
            var validationContext = networkSettings.UseDHCP
                ? new IPAddressValidationContext(networkSettings.SubnetMask)
                : new IPAddressValidationContext(networkSettings.SubnetMask, networkSettings.StaticAddress);

            var result = await ValidateIPAddressAsync(validationContext, networkSettings.GatewayAddress, CancellationToken.None).ConfigureAwait(true);

            return result.Success ? null : result.ErrorMessage;
        }

        private Task<string> ValidateUseGatewayAsync(NetworkSettingsDeviceModel networkSettings)
        {
            // Validation of static ip, mask and gateway depends on enabled/disabled gateway
            RaisePropertyChanged(nameof(StaticAddress));
            RaisePropertyChanged(nameof(SubnetMask));
            RaisePropertyChanged(nameof(GatewayAddress));

            // This rule and the DHCP rule only trigger other rules and never report an error
            // themselves.
            return Task.FromResult((string)null);
        }

        private Task<string> ValidateUseDhcpAsync(NetworkSettingsDeviceModel networkSettings)
        {
            // Validation of static ip and gateway depends on enabled/disabled dhcp
            RaisePropertyChanged(nameof(StaticAddress));
            RaisePropertyChanged(nameof(GatewayAddress));

            return Task.FromResult((string)null);
        }
        #endregion

        #region Validators

        /// <summary>
        /// Each validator helper asks the provider for the validators of one subject type and runs
        /// them on the text with the given context.
        /// </summary>
        private Task<ValidationResult> ValidateHostnameAsync(ValidationContext validationContext, string value, CancellationToken cancellationToken)
            => _validatorProvider.GetValidators(SubjectType.HostName).IsValidAsync(validationContext, value, cancellationToken);

        private Task<ValidationResult> ValidateIPAddressAsync(ValidationContext validationContext, string value, CancellationToken cancellationToken)
            => _validatorProvider.GetValidators(SubjectType.IPAddress).IsValidAsync(validationContext, value, cancellationToken);

        private Task<ValidationResult> ValidateIPMaskAsync(ValidationContext validationContext, string value, CancellationToken cancellationToken)
            => _validatorProvider.GetValidators(SubjectType.IPNetworkMask).IsValidAsync(validationContext, value, cancellationToken);

        /// <summary>
        /// The port is validated as text by the NetworkPort validators; this model does no numeric
        /// parsing itself.
        /// </summary>
        private Task<ValidationResult> ValidatePortAddressAsync(ValidationContext validationContext, string value, CancellationToken cancellationToken)
            => _validatorProvider.GetValidators(SubjectType.NetworkPort).IsValidAsync(validationContext, value, cancellationToken);

        #endregion
    }
}
