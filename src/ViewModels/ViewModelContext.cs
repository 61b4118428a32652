/*
 * Holds the devices that a view model works on, as the read-only list that ToSafeList returns.
 */
using System.Collections.Generic;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Models;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    public sealed class ViewModelContext
    {
        public ViewModelContext(IEnumerable<Device> devices)
        {
            Devices = devices.ToSafeList();
        }

        public IReadOnlyList<Device> Devices { get; }
    }
}
