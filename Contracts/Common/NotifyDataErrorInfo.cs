using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Ixdalin.AMCIPConfig.Contracts.Common.Rules;

namespace Ixdalin.AMCIPConfig.Contracts.Common
{
    /// <summary>
    /// Bindable object whose properties are validated by <see cref="Rules"/> once they are applied.
    /// </summary>
    public abstract class NotifyDataErrorInfo<T> : BindableBase, INotifyDataErrorInfo
        where T : NotifyDataErrorInfo<T>
    {
        private readonly object _sync = new object();
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, int> _runs = new Dictionary<string, int>();

        protected NotifyDataErrorInfo()
        {
            Rules = new RuleCollection<T>();
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>True if any property has at least one error.</summary>
        public bool HasErrors
        {
            get
            {
                lock (_sync)
                {
                    return _errors.Count > 0;
                }
            }
        }

        /// <summary>Gets the validation rules; <see cref="RuleCollection{T}.Apply"/> starts them.</summary>
        protected RuleCollection<T> Rules { get; }

        /// <summary>Gets the error texts of a property (empty when it is valid).</summary>
        public IEnumerable GetErrors(string propertyName)
        {
            lock (_sync)
            {
                return propertyName != null && _errors.TryGetValue(propertyName, out var errors)
                    ? errors.ToList()
                    : new List<string>();
            }
        }

        /// <summary>Starts a validation run of a property and returns its number.</summary>
        internal int StartValidation(string propertyName)
        {
            lock (_sync)
            {
                _runs.TryGetValue(propertyName, out var run);
                _runs[propertyName] = ++run;
                return run;
            }
        }

        /// <summary>Stores the errors of a run, unless a later run of the property was started.</summary>
        internal void SetErrors(string propertyName, int run, List<string> errors)
        {
            lock (_sync)
            {
                if (_runs[propertyName] != run)
                {
                    return;
                }

                if (errors.Count > 0)
                {
                    _errors[propertyName] = errors;
                }
                else
                {
                    _errors.Remove(propertyName);
                }
            }

            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
