/*
 * Sets up AutoMapper conversions between the communication library's discovery and firmware types,
 * the core device models, the UI view models and the contract models handed to plugins. All the
 * work happens in the constructor, which registers one map per source and target pair. Many maps
 * build their target through a constructor and then ignore every other member, so AutoMapper sets
 * nothing after construction. Some maps call ctx.Mapper.Map to reuse another map registered here
 * (capabilities, network settings, addresses), so those inner maps must exist in the same
 * configuration. The private helpers hold logic too involved for inline lambdas.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Security;
using AutoMapper;
using Ixdalin.AMCIPConfig.Core.Configurations;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Models;
using Ixdalin.AMCIPConfig.Core.Services;
using Ixdalin.AMCIPConfig.Core.Validators;
using Ixdalin.AMCIPConfig.Core.ViewModels;
using Ixdalin.Net.Amc.Communications.Discovery;
using Ixdalin.Net.Amc.Communications.FirmwareManagement;
using Device = Ixdalin.AMCIPConfig.Contracts.Models.Device;

namespace Ixdalin.AMCIPConfig.Core.Infrastructure.AutoMapper
{
    internal class CoreProfile : Profile
    {

        public CoreProfile()
        {
            // No member is mapped from a method; AutoMapper 10 fails on newer runtimes when it
            // scans generic interface methods of a source type (string, IEquatable<T>).
            ShouldMapMethod = _ => false;
            
            // Name comes from the hostname, and CurrentAddress and Port are split out of EndPoint.
            // Because all other members are ignored, a new view-model property stays at its
            // default until it is added here.
            CreateMap<Models.Device, MainWindowDeviceModel>()
                .ForMember(d => d.Id, opt => opt.MapFrom(src => src.Id))
                .ForMember(d => d.Name, opt => opt.MapFrom(src => src.NetworkSettings.Hostname))
                .ForMember(d => d.CredentialRequired, opt => opt.MapFrom(src => src.CredentialRequired))
                .ForMember(d => d.UseDHCP, opt => opt.MapFrom(src => src.NetworkSettings.UseDHCP))
                .ForMember(d => d.StaticAddress, opt => opt.MapFrom(src => src.NetworkSettings.StaticAddress))
                .ForMember(d => d.CurrentAddress, opt => opt.MapFrom(src => src.EndPoint.Address))
                .ForMember(d => d.Port, opt => opt.MapFrom(src => src.EndPoint.Port))
                .ForMember(d => d.MacAddress, opt => opt.MapFrom(src => src.MacAddress))
                .ForMember(d => d.SerialNo, opt => opt.MapFrom(src => src.SerialNo))
                .ForMember(d => d.Capabilities, opt => opt.MapFrom(src => src.Capabilities))
                .ForAllOtherMembers(opt => opt.Ignore());
            
            // LegacyCommunication is true only when the DTLS flag is absent. For example,
            // CanChangePort|CanSetGateway ANDed with DTLS gives None, so the result is true; with
            // DTLS set it is false.
            CreateMap<Models.Device, CredentialManagerDeviceModel>()
                .ForMember(d => d.Id, opt => opt.MapFrom(src => src.Id))
                .ForMember(d => d.Name, opt => opt.MapFrom(src => src.NetworkSettings.Hostname))
                .ForMember(d => d.LegacyCommunication, opt => opt.MapFrom(src => (src.Capabilities & DeviceCapabilities.DTLS) == DeviceCapabilities.None))
                .ForMember(d => d.RequiresCustomKey, opt => opt.MapFrom(src => src.RequiresCustomKey))
                .ForAllOtherMembers(opt => opt.Ignore());
                
            CreateMap<Models.Device, FirmwareManagerDeviceModel>()
                .ForMember(d => d.Id, opt => opt.MapFrom(src => src.Id))
                .ForMember(d => d.Name, opt => opt.MapFrom(src => src.NetworkSettings.Hostname))
                .ForAllOtherMembers(opt => opt.Ignore());
                
            // HasCredential reflects only whether LegacyPassword is non-null, not what it
            // contains.
            CreateMap<Models.Device, ChangeCustomKeyDeviceModel>()
                .ForMember(d => d.Id, opt => opt.MapFrom(src => src.Id))
                .ForMember(d => d.Name, opt => opt.MapFrom(src => src.NetworkSettings.Hostname))
                .ForMember(d => d.LegacyCommunication, opt => opt.MapFrom(src => (src.Capabilities & DeviceCapabilities.DTLS) == DeviceCapabilities.None))
                .ForMember(d => d.HasCredential, opt => opt.MapFrom(src => src.LegacyPassword != null))
                .ForAllOtherMembers(opt => opt.Ignore());

            // Only the device collection and a fixed false are passed to the constructor; nothing
            // else on the context is copied.
            CreateMap<ViewModelContext, DeviceValidationContext>()
                .ConstructUsing(d => new DeviceValidationContext(d.Devices, false))
                .ForAllOtherMembers(opt => opt.Ignore());
                
            // This map and the next both build FirmwareVersion through CreateFirmwareVersion; the
            // overload is picked by the static type of the source.
            CreateMap<AmcFirmwareVersion, Models.FirmwareVersion>()
                .ConstructUsing(d => CreateFirmwareVersion(d))
                .ForAllOtherMembers(opt => opt.Ignore());
                
            CreateMap<Ixdalin.Net.Amc.Communications.FirmwareManagement.FirmwareVersion, Models.FirmwareVersion>()
                .ConstructUsing(d => CreateFirmwareVersion(d))
                .ForAllOtherMembers(opt => opt.Ignore());
                
            // ConvertUsing replaces the whole conversion, so the flags come only from
            // MapCapabilities and no member matching takes place.
            CreateMap<AmcCapabilities, DeviceCapabilities>()
                .ConvertUsing((a, _) => MapCapabilities(a));
            
            // Every value is taken from the discovered device's nested settings and passed
            // straight to the constructor, in the order the constructor expects.
            CreateMap<DiscoveredAmcDevice, NetworkSettings>()
                .ConstructUsing(d => new NetworkSettings(d.NetworkSettings.Hostname, d.NetworkSettings.Port,
                    d.NetworkSettings.UseDhcp, d.NetworkSettings.StaticAddress,
                    d.NetworkSettings.UseGateway, d.NetworkSettings.SubnetMask,
                    d.NetworkSettings.GatewayAddress));

            // The MAC is rebuilt as a new PhysicalAddress from its bytes. The nested Map calls
            // rely on the NetworkSettings and capability maps above. The two ignored members are
            // already supplied to the constructor from SecurityDetail, so AutoMapper is told to
            // leave them as constructed.
            CreateMap<DiscoveredAmcDevice, Models.Device>()
                .ConstructUsing((d, ctx) => new Models.Device(new PhysicalAddress(d.MacAddress.GetAddressBytes()),
                                d.SerialNumber, d.CurrentIpEndpoint, ctx.Mapper.Map<NetworkSettings>(d),
                                ctx.Mapper.Map<DeviceCapabilities>(d.Capabilities), 
                                d.SecurityDetail.LegacyPassword, d.SecurityDetail.HasCustomKey))
                .ForMember(d => d.LegacyPassword, opt => opt.Ignore())
                .ForMember(d => d.RequiresCustomKey, opt => opt.Ignore());

            // These two use extension methods from the Extensions namespace to move between plain
            // and secure strings.
            CreateMap<string, SecureString>().ConstructUsing(d => d.ToSecureString());
            CreateMap<SecureString, string>().ConstructUsing(d => d.FromSecureString());
            // This uses the helper's default '-' separator, so a PhysicalAddress becomes text such
            // as "00-1A-2B-3C-4D-5E".
            CreateMap<PhysicalAddress, string>().ConstructUsing((d, _) => MacAddressToString(d));

            // The source is a tuple so that the validator provider can reach the view model's
            // constructor along with the device. Numbers and addresses are turned into text here,
            // and the reverse map below parses them back.
            CreateMap<(IValidatorProvider, Models.Device), NetworkSettingsDeviceModel>()
                .ConstructUsing((tuple, ctx) => new NetworkSettingsDeviceModel(tuple.Item1)
                {
                    Hostname = tuple.Item2.NetworkSettings.Hostname,
                    SerialNo = tuple.Item2.SerialNo,
                    // ReSharper disable once PossibleNullReferenceException
                    MacAddress = ctx.Mapper.Map<string>(tuple.Item2.MacAddress),
                    Port = tuple.Item2.NetworkSettings.Port.ToString(),
                    UseDHCP = tuple.Item2.NetworkSettings.UseDHCP,
                    StaticAddress = ctx.Mapper.Map<string>(tuple.Item2.NetworkSettings.StaticAddress),
                    UseGateway = tuple.Item2.NetworkSettings.UseGateway,
                    SubnetMask = ctx.Mapper.Map<string>(tuple.Item2.NetworkSettings.SubnetMask),
                    GatewayAddress = ctx.Mapper.Map<string>(tuple.Item2.NetworkSettings.GatewayAddress),
                })
                .ForAllOtherMembers(opt => opt.Ignore());
            
            CreateMap<string, IPAddress>()
                .ConstructUsing(d => string.IsNullOrEmpty(d) ? null : IPAddress.Parse(d))
                .ForAllMembers(opt => opt.Ignore());

            // Port goes through int.Parse, which throws FormatException for empty or non-numeric
            // text and OverflowException for values outside int. The three address fields use the
            // string-to-IPAddress map above.
            CreateMap<NetworkSettingsDeviceModel, NetworkSettings>()
                .ConstructUsing((d, ctx) =>
                    new NetworkSettings(d.Hostname, int.Parse(d.Port), d.UseDHCP,
                        ctx.Mapper.Map<IPAddress>(d.StaticAddress),
                        d.UseGateway,
                        ctx.Mapper.Map<IPAddress>(d.SubnetMask),
                        ctx.Mapper.Map<IPAddress>(d.GatewayAddress)));
            
            // Only these two options are copied in either direction; this map and the next leave
            // every other member untouched.
            CreateMap<AppOptions, AppOptionsModel>()
                .ForMember(d => d.DiscoveryTimeout, opt => opt.MapFrom(src => src.DiscoveryTimeout))
                .ForMember(d => d.AmcLoggingEnabled, opt => opt.MapFrom(src => src.AmcLoggingEnabled))
                .ForAllOtherMembers(opt => opt.Ignore());
            
            CreateMap<AppOptionsModel, AppOptions>()
                .ForMember(d => d.DiscoveryTimeout, opt => opt.MapFrom(src => src.DiscoveryTimeout))
                .ForMember(d => d.AmcLoggingEnabled, opt => opt.MapFrom(src => src.AmcLoggingEnabled))
                .ForAllOtherMembers(opt => opt.Ignore());
            
            // Converts a core device into the plugin contract type. The nested maps below convert
            // network settings and capabilities, while the MAC, endpoint and security values are
            // passed through as they are.
            CreateMap<Models.Device, Device>()
                .ConstructUsing((d, ctx) => new Device(d.MacAddress, d.SerialNo, d.EndPoint,
                    ctx.Mapper.Map<Contracts.Models.NetworkSettings>(d.NetworkSettings),
                    ctx.Mapper.Map<Contracts.Models.DeviceCapabilities>(d.Capabilities),
                    d.LegacyPassword, d.RequiresCustomKey));
                    
            CreateMap<Models.NetworkSettings, Contracts.Models.NetworkSettings>()
                .ConstructUsing(d => new Contracts.Models.NetworkSettings(d.Hostname, d.Port, d.UseDHCP, 
                    d.StaticAddress, d.UseGateway, d.SubnetMask, d.GatewayAddress));
            
            // The cast through int keeps the numeric flag value unchanged. A flag therefore lines
            // up only where both enums give it the same number.
            CreateMap<Models.DeviceCapabilities, Contracts.Models.DeviceCapabilities>()
                .ConstructUsing(d => (Contracts.Models.DeviceCapabilities)(int)d);
            

            // No members are ignored here, so AutoMapper matches members by name.
            CreateMap<ViewModelContext, Contracts.PluginViewModelContext>();
        }

        /// <summary>
        /// If either part of the version is null, the matching argument becomes null rather than
        /// throwing.
        /// </summary>
        private static Models.FirmwareVersion CreateFirmwareVersion(AmcFirmwareVersion version)
        {
            return new Models.FirmwareVersion(version.BootloaderVersion?.DisplayVersion,
                                                version.ApplicationVersion?.DisplayVersion);
        }
        
        private static Models.FirmwareVersion CreateFirmwareVersion(Ixdalin.Net.Amc.Communications.FirmwareManagement.FirmwareVersion version)
        {
            // A Version beginning with "00." fills only the first constructor argument; any other
            // Version fills only the second. For example, "00.05" fills the first and "01.20"
            // fills the second.
            return version.Version.StartsWith("00.") ? new Models.FirmwareVersion(version.DisplayVersion, null) : new Models.FirmwareVersion(null, version.DisplayVersion);
        }

        /// <summary>
        /// Each boolean adds one flag. For example, CanChangePort alone gives
        /// DeviceCapabilities.CanChangePort, and all three false gives None.
        /// </summary>
        private static DeviceCapabilities MapCapabilities(AmcCapabilities capabilities)
        {
            var deviceCapabilities = DeviceCapabilities.None;
            
            if(capabilities.CanChangePort)
                deviceCapabilities |= DeviceCapabilities.CanChangePort;
            
            if(capabilities.CanSetGateway)
                deviceCapabilities |= DeviceCapabilities.CanSetGateway;
            
            if(capabilities.UsesSecureCommunicationModel)
                deviceCapabilities |= DeviceCapabilities.DTLS;
            
            return deviceCapabilities;
        }
        
        private static string MacAddressToString(PhysicalAddress address, char separator = '-')
        {
            // A missing address maps to null instead of throwing.
            if (address == null) return null;
            var bytes = address.GetAddressBytes();
            // Argument 0 is the separator, and arguments 1 to 6 are bytes 0 to 5 as two-digit
            // uppercase hex. Only those six bytes are written.
            return string.Format(CultureInfo.InvariantCulture, "{1:X2}{0}{2:X2}{0}{3:X2}{0}{4:X2}{0}{5:X2}{0}{6:X2}", separator, bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5]);
        }
    }
}
