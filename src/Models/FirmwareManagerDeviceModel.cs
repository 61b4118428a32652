/*
 * Bindable row for one device in the firmware manager view. It holds the id, the name, the
 * device's current bootloader and application versions, the firmware chosen for it, and the
 * upgrade stage, progress and hint text. Each setter goes through SetProperty so bound views are
 * notified. The model owns the Firmware placed in NewFirmware and disposes it when it is replaced
 * or when the model is disposed.
 */
using Ixdalin.AMCIPConfig.Contracts.Common;
using System;

namespace Ixdalin.AMCIPConfig.Core.Models
{
    public sealed class FirmwareManagerDeviceModel : BindableBase, IDisposable
    {
        private Firmware _newFirmware;
        private string _name;
        private string _id;
        private string _application;
        private string _bootloader;
        private int _progress;
        private string _upgradeStage;
        private string _hint;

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

        public string CurrentBootloader
        {
            get => _bootloader;
            set => SetProperty(ref _bootloader, value);
        }

        public string CurrentApplication
        {
            get => _application;
            set => SetProperty(ref _application, value);
        }

        public Firmware NewFirmware
        {
            get => _newFirmware;
            set
            {
                // The model owns its firmware, so the one that is replaced is disposed.
                var previous = _newFirmware;
                // The old firmware is disposed only when SetProperty reports a change, so
                // assigning the same instance again does not dispose the firmware still in use.
                if (SetProperty(ref _newFirmware, value))
                {
                    previous?.Dispose();
                }
            }
        }

        public string UpgradeStage
        {
            get => _upgradeStage;
            set => SetProperty(ref _upgradeStage, value);
        }

        public int Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        public string HintMsg
        {
            get => _hint;
            set => SetProperty(ref _hint, value);
        }


        public void Dispose()
        {
            // A firmware replaced through the setter was disposed there; only the current one is
            // left.
            NewFirmware?.Dispose();
        }

        /// <summary>
        /// Uses Name as the hostname and Id as the serial number in the text.
        /// </summary>
        public override string ToString() => $"AMC (Hostname: {Name}, Serial No: {Id})";
    }
}
