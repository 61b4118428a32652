using System.Threading.Tasks;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    /// <summary>
    /// Provides the resource access service.
    /// </summary>
    public interface IResourceAccessService
    {
        /// <summary>
        /// Gets help file asynchronously.
        /// </summary>
        Task<string> GetHelpFileAsync();
    }
}
