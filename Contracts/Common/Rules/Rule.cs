using System;
using System.Threading.Tasks;

namespace Ixdalin.AMCIPConfig.Contracts.Common.Rules
{
    /// <summary>
    /// A validation rule of one property of <typeparamref name="T"/>.
    /// </summary>
    public abstract class Rule<T>
    {
        protected Rule(string propertyName)
        {
            PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
        }

        /// <summary>Gets the name of the validated property.</summary>
        public string PropertyName { get; }

        /// <summary>Validates <paramref name="target"/>; the result is the error text, or null when valid.</summary>
        public abstract Task<string> ValidateAsync(T target);
    }
}
