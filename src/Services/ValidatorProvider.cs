/*
 * Sorts the injected input validators by subject type once, at construction: for each SubjectType
 * value it keeps the validators whose Supports returns true, so one validator can be listed under
 * several types and a type can end up with an empty list.
 */
namespace Ixdalin.AMCIPConfig.Core.Services
{
    using System;
    using System.Collections.Generic;
    using Ixdalin.AMCIPConfig.Core.Extensions;
    using System.Linq;
    using Ixdalin.AMCIPConfig.Core.Validators;

    internal sealed class ValidatorProvider : IValidatorProvider
    {
        #region Fields
        private readonly IDictionary<SubjectType, IReadOnlyList<IInputValidator>> _validators;
        #endregion

        #region Constructors

        public ValidatorProvider(IEnumerable<IInputValidator>? policies)
        {
            this._validators = new Dictionary<SubjectType, IReadOnlyList<IInputValidator>>();
            var validatorList = policies?.ToSafeList() ??
                          throw new ArgumentNullException(nameof(policies));
            // An empty validator list is refused, while a type that no validator supports is still
            // allowed.
            if (validatorList.Count == 0)
            {
                throw new ArgumentException("No validators are found", nameof(policies));
            }
            this.FillDictionary(validatorList);
        }
        #endregion

        public IReadOnlyCollection<IInputValidator> GetValidators(SubjectType subjectType)
        {
            // Each call returns a new read-only copy; a SubjectType value outside the defined ones
            // has no key and throws KeyNotFoundException.
            return this._validators[subjectType].ToList().AsReadOnly();
        }
        private void FillDictionary(IEnumerable<IInputValidator> inputValidators)
        {
            var validators = inputValidators.ToList();
            foreach (var subjectType in (SubjectType[])Enum.GetValues(typeof(SubjectType)))
            {
                this._validators[subjectType] = validators.Where(x => x.Supports(subjectType)).ToList().AsReadOnly();
            }
        }
    }
}
