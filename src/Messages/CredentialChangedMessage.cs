/*
 * Message carrying the id of a device whose credential changed, with the new credential or null; a
 * null or empty device id throws ArgumentNullException.
 */
using Ixdalin.AMCIPConfig.Core.Common;
using Ixdalin.AMCIPConfig.Core.Models;
using System;

namespace Ixdalin.AMCIPConfig.Core.Messages
{
    internal sealed class CredentialChangedMessage : IMessage
    {
        public CredentialChangedMessage(string deviceId, Credential credential = null)
        {
            if (string.IsNullOrEmpty(deviceId))
                throw new ArgumentNullException(nameof(deviceId));
            DeviceId = deviceId;
            Credential = credential;
        }

        public string DeviceId { get; }

        public Credential Credential { get; }
    }
}
