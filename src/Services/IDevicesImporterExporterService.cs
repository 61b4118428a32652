using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Models;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    /// <summary>
    /// Provides devices import and export service.
    /// </summary>
    public interface IDevicesImporterExporterService
    {        
        /// <summary>
        /// Imports devices from the specified <paramref name="file"/> asynchronously.
        /// </summary>
        /// <param name="file">The file path to the devices definition file.</param>
        /// <exception cref="System.IO.FileNotFoundException"><paramref name="file"/> was not found.</exception>
        Task ImportAsync(string file);

        /// <summary>
        /// Exports the specified devices to <paramref name="file"/>.
        /// </summary>
        /// <param name="devices">The devices to export.</param>
        /// <param name="file">The file path to the devices definition file.</param>
        Task ExportAsync(IEnumerable<Device> devices, string file);
    }
}
