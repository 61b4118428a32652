/*
 * Bindable row for one device in the main window list. It holds display values such as name,
 * serial, MAC, addressing mode, addresses, port and issues text, plus the flags that decide its
 * DeviceState. DeviceState is computed rather than stored, so the setters of the three flags it
 * reads raise a change for it by hand. The address properties also have string forms derived from
 * the IPAddress values via ToSortableString.
 */
using Ixdalin.AMCIPConfig.Contracts.Common;
using Ixdalin.AMCIPConfig.Core.Extensions;
using System.Net;
using System.Windows.Input;

namespace Ixdalin.AMCIPConfig.Core.Models
{
    public sealed class MainWindowDeviceModel : BindableBase
    {
        private string _id;
        private string _name;
        private string _serialNo;
        private string _macAddress;
        private bool _useDHCP;
        private IPAddress _staticAddress;
        private IPAddress _currentAddress;
        private int _port;
        private string _issues;
        private bool _hasCredential;
        private bool _credentialRequired;
        private bool _rescanRequired;

        public DeviceState DeviceState
        {
            get
            {
                // A rescan takes priority: a device that needs one shows Reload even when it is
                // also locked or unlocked.
                if (RescanRequired)
                    return DeviceState.Reload;

                // Without a credential requirement the state is Default whatever HasCredential is;
                // with one, HasCredential picks Unlocked over Locked. Example: required true and
                // has false gives Locked.
                return _credentialRequired ? HasCredential ? DeviceState.Unlocked : DeviceState.Locked : DeviceState.Default;
            }
        }

        public string Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public bool CredentialRequired
        {
            get => _credentialRequired;
            set
            {
                SetProperty(ref _credentialRequired, value);
                // The DeviceState notification is raised on every assignment, because the result
                // of SetProperty is not checked here.
                RaisePropertyChanged(nameof(DeviceState));
            }
        }

        public bool HasCredential
        {
            get => _hasCredential;
            set
            {
                SetProperty(ref _hasCredential, value);
                RaisePropertyChanged(nameof(DeviceState));
            }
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
            get => _useDHCP;
            set => SetProperty(ref _useDHCP, value);
        }

        public IPAddress StaticAddress
        {
            get => _staticAddress;
            set => SetProperty(ref _staticAddress, value);
        }

        /// <summary>
        /// Null when no static address is set.
        /// </summary>
        public string StaticAddressStringValue => StaticAddress?.ToSortableString();

        public IPAddress CurrentAddress
        {
            get => _currentAddress;
            set => SetProperty(ref _currentAddress, value);
        }

        public string CurrentAddressStringValue => CurrentAddress?.ToSortableString();

        public int Port
        {
            get => _port;
            set => SetProperty(ref _port, value);
        }

        public string DeviceIssues
        {
            get => _issues;
            set => SetProperty(ref _issues, value);
        }

        public bool RescanRequired
        {
            get => _rescanRequired;
            set
            {
                SetProperty(ref _rescanRequired, value);
                RaisePropertyChanged(nameof(DeviceState));
            }
        }

        /// <summary>
        /// Settable by the owner; the model never creates this command itself.
        /// </summary>
        public ICommand ShowDeviceIssuesCommand { get; set; }

        public DeviceCapabilities Capabilities { get; set; }

        public override string ToString() => $"AMC (Hostname: {Name}; SerialNo: {SerialNo})";
    }
}
