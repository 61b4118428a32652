using System.Threading.Tasks;
using Ixdalin.Security.SmartSec.KeyHandling;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    /// <summary>
    /// Provides the password assessor.
    /// </summary>
    public interface IPasswordAssessor
    {
        /// <summary>
        /// Estimates the password strength level.
        /// </summary>
        /// <param name="password">The password to estimate.</param>
        Task<PasswordStrengthLevel> EstimatePasswordStrengthAsync(string password);
    }
}
