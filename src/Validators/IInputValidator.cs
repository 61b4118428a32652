using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.AMCIPConfig.Core.Validators
{
    /// <summary>
    /// Provides a general purpose input validator.
    /// </summary>
    public interface IInputValidator
    {
        /// <summary>
        /// Checks whether the subject can be validated.
        /// </summary>
        /// <param name="subjectType">The type of subject to validate.</param>
        bool Supports(SubjectType subjectType);

        /// <summary>
        /// Validates the specific subject asynchronously.
        /// </summary>
        /// <param name="context">An instance of <see cref="ValidationContext"/>.</param>
        /// <param name="subject">An subject to validate.</param>
        /// <param name="cancellationToken">Optional cancellationToken.</param>
        Task<ValidationResult> IsValidAsync(ValidationContext context, object subject, CancellationToken cancellationToken = default);
    }
}
