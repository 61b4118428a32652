using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Ixdalin.AMCIPConfig.Contracts;
using Ixdalin.AMCIPConfig.Core.Common;

namespace Ixdalin.AMCIPConfig
{
    /// <summary>
    /// A command whose work can be awaited.
    /// </summary>
    public interface IAsyncCommand : ICommand
    {
        /// <summary>
        /// Runs the command and completes when its work is done.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        Task ExecuteAsync(object parameter);
    }

    /// <summary>
    /// Creates delegate, async and composite commands. No command tests <c>CanExecute</c> before it
    /// runs: the view does.
    /// </summary>
    internal sealed class CommandFactory : ICommandFactory
    {
        private readonly IErrorHandler _errorHandler;

        public CommandFactory(IErrorHandler errorHandler)
        {
            _errorHandler = errorHandler ?? throw new ArgumentNullException(nameof(errorHandler));
        }

        public ICommand CreateDelegateCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            return new DelegateCommand(execute ?? throw new ArgumentNullException(nameof(execute)), canExecute);
        }

        public ICommand CreateAsyncCommand(Func<object, Task> execute, Func<object, bool> canExecute = null)
        {
            return new AsyncCommand(execute ?? throw new ArgumentNullException(nameof(execute)), canExecute, _errorHandler);
        }

        public ICommand CreateCompositeCommand(params ICommand[] commands)
        {
            return new CompositeCommand(commands ?? throw new ArgumentNullException(nameof(commands)), _errorHandler);
        }

        /// <summary>
        /// Base of the commands: the view asks <c>CanExecute</c> whenever it shows or runs a
        /// command, so no change is announced.
        /// </summary>
        private abstract class Command : ICommand
        {
            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public abstract bool CanExecute(object parameter);

            public abstract void Execute(object parameter);
        }

        private sealed class DelegateCommand : Command
        {
            private readonly Action<object> _execute;
            private readonly Func<object, bool> _canExecute;

            public DelegateCommand(Action<object> execute, Func<object, bool> canExecute)
            {
                _execute = execute;
                _canExecute = canExecute;
            }

            public override bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

            public override void Execute(object parameter) => _execute(parameter);
        }

        /// <summary>
        /// Base of the awaitable commands; <c>Execute</c> starts the work and hands a fault to the
        /// error handler.
        /// </summary>
        private abstract class AwaitableCommand : Command, IAsyncCommand
        {
            private readonly IErrorHandler _errorHandler;

            protected AwaitableCommand(IErrorHandler errorHandler)
            {
                _errorHandler = errorHandler;
            }

            public abstract Task ExecuteAsync(object parameter);

            public override async void Execute(object parameter)
            {
                try
                {
                    await ExecuteAsync(parameter).ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    _errorHandler.Handle(exception);
                }
            }
        }

        private sealed class AsyncCommand : AwaitableCommand
        {
            private readonly Func<object, Task> _execute;
            private readonly Func<object, bool> _canExecute;

            public AsyncCommand(Func<object, Task> execute, Func<object, bool> canExecute, IErrorHandler errorHandler)
                : base(errorHandler)
            {
                _execute = execute;
                _canExecute = canExecute;
            }

            public override bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

            public override Task ExecuteAsync(object parameter) => _execute(parameter);
        }

        /// <summary>
        /// Runs its parts in order, awaiting the async ones; it can run when every part can.
        /// </summary>
        private sealed class CompositeCommand : AwaitableCommand
        {
            private readonly ICommand[] _commands;

            public CompositeCommand(ICommand[] commands, IErrorHandler errorHandler)
                : base(errorHandler)
            {
                _commands = commands;
            }

            public override bool CanExecute(object parameter) => Array.TrueForAll(_commands, c => c.CanExecute(parameter));

            public override async Task ExecuteAsync(object parameter)
            {
                foreach (var command in _commands)
                {
                    if (command is IAsyncCommand asyncCommand)
                    {
                        await asyncCommand.ExecuteAsync(parameter).ConfigureAwait(false);
                    }
                    else
                    {
                        command.Execute(parameter);
                    }
                }
            }
        }
    }
}
