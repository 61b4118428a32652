/*
 * Message listing devices whose issues changed. The constructor copies the sequence into a list
 * once, so later changes to the source are not seen, and it throws if the sequence is null or
 * empty.
 */
using Ixdalin.AMCIPConfig.Core.Common;
using Ixdalin.AMCIPConfig.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.AMCIPConfig.Core.Messages
{
    internal sealed class DeviceIssuesChangedMessage : IMessage
    {
        public DeviceIssuesChangedMessage(IEnumerable<Device> devices)
        {
            if (devices == null)
                throw new ArgumentNullException(nameof(devices));

            Devices = devices.ToList();

            if (Devices.Count == 0)
                throw new ArgumentException($"No device was provided!", nameof(devices));
        }

        public IReadOnlyCollection<Device> Devices { get; }
    }
}
