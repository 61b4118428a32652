using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Configurations;

namespace Ixdalin.AMCIPConfig.Core.Repositories
{
    /// <summary>
    /// Provides access to device application file storage.
    /// </summary>
    public interface IAppOptionRepository
    {
        /// <summary>
        /// Gets <see cref="AppOptions"/>.
        /// </summary>
        AppOptions Get();

        /// <summary>
        /// Updates the device options file.
        /// </summary>
        /// <param name="options">The options to update.</param>
        Task UpdateAsync(AppOptions options);
    }
}
