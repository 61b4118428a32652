using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Models;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    /// <summary>
    /// Provides the device validation service.
    /// </summary>
    public interface IDeviceValidationService : IDisposable
    {
        /// <summary>
        /// Gets validation errors asynchronously.
        /// </summary>
        /// <param name="device">The <see cref="Device"/>.</param>
        Task<IList<string>> GetValidationErrorsAsync(Device device);
    }
}
