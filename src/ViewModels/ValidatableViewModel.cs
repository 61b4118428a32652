/*
 * Gives view models asynchronous, per-property validation reported through INotifyDataErrorInfo.
 * Subclasses register one validation function per property name. The class listens to its own
 * PropertyChanged, so every change runs the matching function and refreshes command CanExecute
 * state. A new run for a property cancels the previous one under an async lock, and only a run
 * that was not superseded writes its errors. A counter of running validations keeps IsValidating
 * true until the last run ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Contracts;
using Ixdalin.AMCIPConfig.Contracts.Common;
using Ixdalin.AMCIPConfig.Core.Extensions;
using Ixdalin.AMCIPConfig.Core.Properties;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    public abstract class ValidatableViewModel : ViewModel, INotifyDataErrorInfo
    {
        private readonly IWpfContext _wpfContext;
        private readonly ICommandManager _commandManager;

        /// <summary>
        /// Holds the errors per property name. Every write stores a non-empty list and clearing
        /// removes the key, so HasErrors only needs to test whether any key exists.
        /// </summary>
        private readonly Dictionary<string, List<string>> _validationErrors;
        /// <summary>
        /// Holds the source of the latest run per property, so the next run can cancel it.
        /// </summary>
        private readonly Dictionary<string, CancellationTokenSource> _validationCTSs;
        private readonly Dictionary<string, Func<CancellationToken, Task<List<string>>>> _validators;

        private readonly AsyncLock _asyncLock;

        private bool _isValidating;
        /// <summary>
        /// Counts the PerformValidationAsync calls in progress; it changes only through
        /// Interlocked.
        /// </summary>
        private int _runningValidations;

        protected ValidatableViewModel(IWpfContext wpfContext, ICommandManager commandManager)
        {
            _wpfContext = wpfContext ?? throw new ArgumentNullException(nameof(wpfContext));
            _commandManager = commandManager ?? throw new ArgumentNullException(nameof(commandManager));

            _asyncLock = new AsyncLock();
            _validationErrors = new Dictionary<string, List<string>>();
            _validationCTSs = new Dictionary<string, CancellationTokenSource>();
            _validators = new Dictionary<string, Func<CancellationToken, Task<List<string>>>>();

            PropertyChanged += OnPropertyChanged;
        }

        public bool IsValidating
        {
            get => _isValidating;
            protected set => SetProperty(ref _isValidating, value);
        }

        public bool IsValid => !IsValidating && !HasErrors;

        public bool RequiresDelay { get; set; }

        #region INotifyDataErrorInfo

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// A null or empty name, or a property with no errors, yields a new empty list, so
        /// entity-level errors are never reported. Otherwise the stored list itself is returned.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName) || !_validationErrors.ContainsKey(propertyName))
            {
                return new List<string>();
            }

            return _validationErrors[propertyName];
        }

        public bool HasErrors => _validationErrors.Count > 0;
        protected IWpfContext WpfContext => _wpfContext;

        #endregion //INotifyDataErrorInfo

        /// <summary>
        /// Each property may have at most one function, and a second registration throws
        /// ArgumentException rather than replacing the first.
        /// </summary>
        protected void RegisterValidator(string propertyName,
            Func<CancellationToken, Task<List<string>>> validationFunc)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            if (_validators.ContainsKey(propertyName))
            {
                throw new ArgumentException("Validation function for property already specified", nameof(propertyName));
            }

            _validators[propertyName] = validationFunc ??
                                        throw new ArgumentNullException(nameof(validationFunc));
        }

        protected async Task ValidateAsync(string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            // Names with no registered function, such as IsValidating, return quietly here, so
            // their notifications pass through OnPropertyChanged without starting a validation.
            if (!_validators.TryGetValue(propertyName, out var validateAsync))
            {
                return;
            }

            var cancellationToken = CancellationToken.None;

            // ConfigureAwait(true) resumes on the captured synchronization context, if there is
            // one, so the shared dictionaries are updated there and not on a pool thread.
            using (await _asyncLock.LockAsync().ConfigureAwait(true))
            {
                // Cancel the existing request
                if (_validationCTSs.TryGetValue(propertyName, out var currentCancellationTokenSource))
                {
                    // Cancelling marks the previous run as superseded, and PerformValidationAsync
                    // then discards its result.
                    currentCancellationTokenSource.Cancel();
                    currentCancellationTokenSource.Dispose();
                }

                // Create a new request
                currentCancellationTokenSource = new CancellationTokenSource();
                _validationCTSs[propertyName] = currentCancellationTokenSource;
                cancellationToken = currentCancellationTokenSource.Token;
            }

            // Validators may ignore the token, so an older run can still finish after a newer one;
            // its result is then dropped, as a cancelled run's is.
            await PerformValidationAsync(propertyName, _validators[propertyName], cancellationToken).ConfigureAwait(true);
        }

        protected int GetNumErrors(string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            return _validationErrors.TryGetValue(propertyName, out var errors) ? errors.Count : 0;
        }

        /// <summary>
        /// Removes the entry without raising ErrorsChanged or any property notification, so the
        /// caller must trigger a refresh itself.
        /// </summary>
        protected void RemoveErrors(string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            _validationErrors.Remove(propertyName);
        }

        /// <summary>
        /// Starts every registered validation at once; each cancels any run already pending for its
        /// property. The task completes when all of them have finished.
        /// </summary>
        public Task ValidateAllAsync()
        {
            return Task.WhenAll(_validators.Keys.Select(ValidateAsync).ToArray());
        }

        /// <summary>
        /// Unsubscribes first, so no property change can start a new validation while the lock, the
        /// token sources and the dictionaries are torn down.
        /// </summary>
        public override void Dispose()
        {
            PropertyChanged -= OnPropertyChanged;

            _asyncLock?.Dispose();

            foreach (var cts in _validationCTSs.Values)
            {
                cts?.Dispose();
            }

            _validationCTSs.Clear();
            _validationErrors.Clear();
            _validators.Clear();
        }

        /// <summary>
        /// IsValid has no setter, so its notification is chained here: raising IsValidating or
        /// HasErrors also raises IsValid. OnPropertyChanged starts no validation for IsValid but
        /// still refreshes the commands.
        /// </summary>
        protected override void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.RaisePropertyChanged(propertyName);

            // ReSharper disable once ExplicitCallerInfoArgument
            if (propertyName == nameof(IsValidating) ||
                // ReSharper disable once ExplicitCallerInfoArgument
                propertyName == nameof(HasErrors))
            {
                // ReSharper disable once ExplicitCallerInfoArgument
                RaisePropertyChanged(nameof(IsValid));
            }
        }

        protected virtual void RaiseErrorsChanged([CallerMemberName] string propertyName = null)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Validation starts without being awaited, so this command refresh happens before the
        /// result is known.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
            // Handle async validation
            ValidateAsync(eventArgs.PropertyName).FireAndForgetSafeAsync();

            _commandManager.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Marks validation as running and awaits the function. It then stores the function's
        /// non-empty error list, or clears the property's entry. A superseded run throws at the
        /// cancellation check and leaves the errors untouched. Any other exception becomes a single
        /// error holding its message. ErrorsChanged is raised in every case. Example: typing "ab"
        /// and then "abc" cancels the "ab" run, so when that run completes it is discarded and only
        /// the "abc" result is stored.
        /// </summary>
        private async Task PerformValidationAsync(string propertyName,
            Func<CancellationToken, Task<List<string>>> validateAsync, CancellationToken cancellationToken)
        {
            Interlocked.Increment(ref _runningValidations);
            IsValidating = true;

            try
            {
                var errors = await validateAsync(cancellationToken).ConfigureAwait(true);
                cancellationToken.ThrowIfCancellationRequested();

                if (errors != null && errors.Any())
                {
                    _validationErrors[propertyName] = errors;
                }
                else
                {
                    if (_validationErrors.ContainsKey(propertyName))
                    {
                        _validationErrors.Remove(propertyName);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                //ignored
            }
            catch (Exception e)
            {
                _validationErrors[propertyName] = new List<string>(new[]
                    {e.Message});
            }

            // IsValidating is cleared only when the last running validation has finished.
            if (Interlocked.Decrement(ref _runningValidations) == 0)
            {
                IsValidating = false;
            }

            RaiseErrorsChanged(propertyName);
        }

        /// <summary>
        /// Sets a single error for a property from outside the registered functions, replacing any
        /// existing list at once. It then raises ErrorsChanged, HasErrors and IsValid through the
        /// WPF context's InvokeAsync.
        /// </summary>
        protected Task ReportErrorAsync(string propertyName, string errorMessage)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            if (string.IsNullOrEmpty(errorMessage))
            {
                throw new ArgumentNullException(nameof(errorMessage));
            }

            _validationErrors[propertyName] = new List<string>
            {
                errorMessage
            };

            return _wpfContext.InvokeAsync(() =>
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
                RaisePropertyChanged("HasErrors");
                RaisePropertyChanged("IsValid");
            });
        }
    }
}
