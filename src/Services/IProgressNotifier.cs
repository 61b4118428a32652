using Ixdalin.Net.Amc.Communications.FirmwareManagement;
using System;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    /// <summary>
    /// Provides progress reporting for updating device firmware.
    /// </summary>
    public interface IProgressNotifier : IProgress<FirmwareDownloadProgress>
    {
        /// <summary>
        /// Reports the operation in failed state.
        /// </summary>
        /// <param name="exception">An exception.</param>
        void ReportFailed(Exception exception);
    }
}
