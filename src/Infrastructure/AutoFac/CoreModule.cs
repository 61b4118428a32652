/*
 * Registers the core library's components with Autofac: a shared messenger and object mapper,
 * options, repositories, services, input and device validators, and view models. Registrations
 * without SingleInstance use Autofac's default, giving a new instance on every resolve, while
 * SingleInstance ones are shared for the container's lifetime. AsImplementedInterfaces exposes
 * each type only through its interfaces.
 */
using Autofac;
using AutoMapper;
using Ixdalin.AMCIPConfig.Core.Common;
using Ixdalin.AMCIPConfig.Core.Configurations;
using Ixdalin.AMCIPConfig.Core.Infrastructure.AutoMapper;
using Ixdalin.AMCIPConfig.Core.Repositories;
using Ixdalin.AMCIPConfig.Core.Services;
using Ixdalin.AMCIPConfig.Core.Validators;
using Ixdalin.AMCIPConfig.Core.Validators.DeviceValidators;
using Ixdalin.AMCIPConfig.Core.Validators.InputValidators;
using Ixdalin.AMCIPConfig.Core.ViewModels;
using Microsoft.Extensions.Options;
using System.Diagnostics.CodeAnalysis;

namespace Ixdalin.AMCIPConfig.Core.Infrastructure.AutoFac
{
    [ExcludeFromCodeCoverage]
    internal class CoreModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // One messenger for the whole program, so every subscriber hears every publisher.
            builder
                .RegisterType<Messenger>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // The mapper configuration with CoreProfile is built on first resolve, and one IMapper
            // is then shared by all consumers.
            builder
                .Register(_ => new MapperConfiguration(cfg => cfg.AddProfile<CoreProfile>()).CreateMapper())
                .As<IMapper>()
                .SingleInstance();

            // IOptions<AppOptions> is served by whatever resolving LazyOptions returns. With no
            // lifetime set, each resolve asks again.
            builder
                .Register<IOptions<AppOptions>>(ctx => ctx.Resolve<LazyOptions>());

            // Autofac looks components up at resolve time, so the order of these two registrations
            // does not matter.
            builder
                .RegisterType<LazyOptions>()
                .AsImplementedInterfaces();

            // Calls IAppOptionRepository.Get on every resolve and registers the result under its
            // own type. A component keeps the value it received at construction.
            builder
                .Register(ctx => ctx.Resolve<IAppOptionRepository>().Get());

            // Both repositories are single instances, so every service and view model works
            // against the same repository objects.
            builder
                .RegisterType<CredentialRepository>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder
                .RegisterType<DeviceRepository>()
                .AsImplementedInterfaces()
                .SingleInstance();
            
            builder
                .RegisterType<ValidatorProvider>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<DeviceDiscoveryService>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<DeviceUpgradeFirmwareService>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<FirmwareService>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<DeviceKeyProvider>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<ProgressNotifier>()
                .AsImplementedInterfaces();


            builder
                .RegisterType<DeviceNetworkService>()
                .AsImplementedInterfaces();

            // A single instance keeps any per-dependency components it receives at construction
            // for the container's lifetime.
            builder
                .RegisterType<DeviceValidationService>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder
                .RegisterType<DevicesImporterExporterService>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<ChangeCredentialService>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<CredentialTesterService>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<PasswordAssessor>()
                .AsImplementedInterfaces();

            // When several validators share an interface, resolving an IEnumerable of it returns
            // all of them, while resolving it singly returns the last one registered.
            builder
                .RegisterType<DeviceCredentialValidator>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<CustomKeyInputValidator>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<DisplayKeyInputValidator>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<LegacyPasswordInputValidator>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<HostnameInputValidator>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<IPAddressInputValidator>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<IPMaskInputValidator>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<NetworkPortInputValidator>()
                .AsImplementedInterfaces();

            // Device validators are single instances, while the input validators above get a new
            // object on each resolve.
            builder
                .RegisterType<HostnameDeviceValidator>()
                .AsImplementedInterfaces()
                .SingleInstance();
            
            builder
                .RegisterType<MacAddressDeviceValidator>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder
                .RegisterType<StaticAddressDeviceValidator>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder
                .RegisterType<CurrentAddressDeviceValidator>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // View models are per-dependency, so each resolve builds a fresh view model with its
            // own state.
            builder
                .RegisterType<AboutBoxViewModel>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<MainWindowViewModel>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<CredentialManagerViewModel>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<ChangeCredentialViewModel>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<FirmwareManagerViewModel>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<NetworkSettingsViewModel>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<OptionsViewModel>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<RequestCredentialViewModel>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<RequestDisplayKeyCredentialViewModel>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<RequestNewCustomKeyCredentialViewModel>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<DeviceReportViewModel>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<AddDeviceViewModel>()
                .AsImplementedInterfaces();

            // The firmware manager's three page view models are registered separately, so each
            // page is resolved as its own object.
            builder
                .RegisterType<FirmwareManagerPageWelcomeViewModel>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<FirmwareManagerPageSelectFirmwareViewModel>()
                .AsImplementedInterfaces();

            builder
                .RegisterType<FirmwareManagerPageUpgradeDevicesViewModel>()
                .AsImplementedInterfaces();
        }
    }
}
