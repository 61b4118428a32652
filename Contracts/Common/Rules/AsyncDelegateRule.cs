using System;
using System.Threading.Tasks;

namespace Ixdalin.AMCIPConfig.Contracts.Common.Rules
{
    /// <summary>
    /// A rule whose delegate returns the error text, or null when valid.
    /// </summary>
    public sealed class AsyncDelegateRule<T> : Rule<T>
    {
        private readonly Func<T, Task<string>> _rule;

        public AsyncDelegateRule(string propertyName, Func<T, Task<string>> rule)
            : base(propertyName)
        {
            _rule = rule ?? throw new ArgumentNullException(nameof(rule));
        }

        public override Task<string> ValidateAsync(T target)
        {
            return _rule(target);
        }
    }
}
