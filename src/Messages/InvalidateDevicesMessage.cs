/*
 * Carries no data, so a recipient can react only to its type.
 */
using Ixdalin.AMCIPConfig.Core.Common;

namespace Ixdalin.AMCIPConfig.Core.Messages
{
    internal sealed class InvalidateDevicesMessage : IMessage
    {
    }
}
