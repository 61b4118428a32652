/*
 * Message naming devices that need a rescan. The list is stored as passed, not copied, and may be
 * empty; only null throws.
 */
using Ixdalin.AMCIPConfig.Core.Common;
using Ixdalin.AMCIPConfig.Core.Models;
using System;
using System.Collections.Generic;

namespace Ixdalin.AMCIPConfig.Core.Messages
{
    public sealed class DevicesRequiresRescanMessage : IMessage
    {
        public DevicesRequiresRescanMessage(IReadOnlyList<Device> devices) 
            => Devices = devices ?? throw new ArgumentNullException(nameof(devices));

        public IReadOnlyList<Device> Devices { get; }
    }
}
