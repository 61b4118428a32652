namespace Ixdalin.AMCIPConfig.Core.Services
{
    using System.Threading.Tasks;
    using Ixdalin.Security.SmartSec.KeyHandling;

    internal sealed class PasswordAssessor : IPasswordAssessor
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PasswordAssessor"/> class.
        /// </summary>
        public PasswordAssessor()
        {
        }

        #endregion Constructors

        /// <summary>
        /// Estimates the password strength asynchronous.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <returns>
        /// Password strenght level.
        /// </returns>
        public Task<PasswordStrengthLevel> EstimatePasswordStrengthAsync(string password)
        {
            // The assessment runs on the thread pool so a slow strength check does not block the
            // caller's thread.
            return Task.Run(() => Ixdalin.Security.SmartSec.KeyHandling.PasswordAssessor.AssessPassword(password).StrengthLevel);
        }
    }
}
