using System;
using System.Collections.Generic;
using Ixdalin.AMCIPConfig.Contracts.Models;

namespace Ixdalin.AMCIPConfig.Contracts
{
    /// <summary>
    /// What a plugin's view model is created for: the selected devices.
    /// </summary>
    public sealed class PluginViewModelContext
    {
        public PluginViewModelContext(IReadOnlyList<Device> devices)
        {
            Devices = devices ?? throw new ArgumentNullException(nameof(devices));
        }

        /// <summary>Gets the selected devices.</summary>
        public IReadOnlyList<Device> Devices { get; }
    }
}
