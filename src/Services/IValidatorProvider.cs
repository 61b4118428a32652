using System.Collections.Generic;
using Ixdalin.AMCIPConfig.Core.Validators;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    /// <summary>
    /// Provides input validators service.
    /// </summary>
    public interface IValidatorProvider
    {
        /// <summary>
        /// Returns the validators by specified <see cref="SubjectType"/>.
        /// </summary>
        /// <param name="subjectType">The type of subject to validate.</param>
        IReadOnlyCollection<IInputValidator> GetValidators(SubjectType subjectType);
    }
}
