using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Ixdalin.AMCIPConfig.Contracts.Common.Rules
{
    /// <summary>
    /// The rules of a <see cref="NotifyDataErrorInfo{T}"/>.
    /// </summary>
    public sealed class RuleCollection<T> : Collection<Rule<T>>
        where T : NotifyDataErrorInfo<T>
    {
        /// <summary>
        /// Evaluates every rule on <paramref name="target"/> now, and a property's rules whenever
        /// that property changes.
        /// </summary>
        public void Apply(T target)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            target.PropertyChanged += (_, e) => _ = EvaluateAsync(target, e.PropertyName);

            foreach (var propertyName in this.Select(x => x.PropertyName).Distinct().ToList())
            {
                _ = EvaluateAsync(target, propertyName);
            }
        }

        /// <summary>
        /// Runs the property's rules in order and stores every error text; a rule that throws
        /// counts as an error with the exception's message.
        /// </summary>
        private async Task EvaluateAsync(T target, string propertyName)
        {
            var rules = this.Where(x => x.PropertyName == propertyName).ToList();
            if (rules.Count == 0)
            {
                return;
            }

            var run = target.StartValidation(propertyName);
            var errors = new List<string>();

            foreach (var rule in rules)
            {
                try
                {
                    // Continue on the caller's context, so errors change where the view binds.
                    var error = await rule.ValidateAsync(target).ConfigureAwait(true);
                    if (error != null)
                    {
                        errors.Add(error);
                    }
                }
                catch (Exception e)
                {
                    errors.Add(e.Message);
                }
            }

            target.SetErrors(propertyName, run, errors);
        }
    }
}
