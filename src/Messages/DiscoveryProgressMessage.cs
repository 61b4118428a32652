/*
 * Message carrying discovery progress as a percentage.
 */
using Ixdalin.AMCIPConfig.Core.Common;

namespace Ixdalin.AMCIPConfig.Core.Messages
{
    /// <summary> DTO for discovery progress info</summary>
    internal class DiscoveryProgressMessage : IMessage
    {
        public DiscoveryProgressMessage(int progress)
        {
            // Out-of-range values are clamped, not rejected: -5 becomes 0 and 120 becomes 100.
            if (progress < 0) progress = 0;
            if (progress > 100) progress = 100;

            Progress = progress;
        }

        public int Progress { get; }
    }
}
