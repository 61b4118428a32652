using System;
using System.Threading.Tasks;

namespace Ixdalin.AMCIPConfig.Contracts.Common.Rules
{
    /// <summary>
    /// A rule that reports a fixed error text when its predicate is false.
    /// </summary>
    public sealed class DelegateRule<T> : Rule<T>
    {
        private readonly string _error;
        private readonly Func<T, bool> _rule;

        public DelegateRule(string propertyName, string error, Func<T, bool> rule)
            : base(propertyName)
        {
            _error = error ?? throw new ArgumentNullException(nameof(error));
            _rule = rule ?? throw new ArgumentNullException(nameof(rule));
        }

        public override Task<string> ValidateAsync(T target)
        {
            return Task.FromResult(_rule(target) ? null : _error);
        }
    }
}
