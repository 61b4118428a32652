/*
 * Message listing devices that changed. Like the other device-list messages, it copies the input
 * into a list on construction and rejects both null and an empty sequence with an exception.
 */
using Ixdalin.AMCIPConfig.Core.Common;
using Ixdalin.AMCIPConfig.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.AMCIPConfig.Core.Messages
{
    internal sealed class DevicesChangedMessage : IMessage
    {
        public DevicesChangedMessage(IEnumerable<Device> devices)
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
