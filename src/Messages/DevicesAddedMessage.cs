/*
 * Message listing devices that were added. The given sequence is enumerated once into a new list;
 * a null sequence throws ArgumentNullException and an empty one throws ArgumentException.
 */
using Ixdalin.AMCIPConfig.Core.Common;
using Ixdalin.AMCIPConfig.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.AMCIPConfig.Core.Messages
{
    internal sealed class DevicesAddedMessage : IMessage
    {
        public DevicesAddedMessage(IEnumerable<Device> devices)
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
