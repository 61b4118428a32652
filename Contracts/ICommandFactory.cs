using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Ixdalin.AMCIPConfig.Contracts
{
    /// <summary>
    /// Creates the commands that view models expose.
    /// </summary>
    public interface ICommandFactory
    {
        /// <summary>
        /// Creates a command that runs <paramref name="execute"/> synchronously.
        /// </summary>
        ICommand CreateDelegateCommand(Action<object> execute, Func<object, bool> canExecute = null);

        /// <summary>
        /// Creates a command that runs <paramref name="execute"/> and whose task can be awaited.
        /// </summary>
        ICommand CreateAsyncCommand(Func<object, Task> execute, Func<object, bool> canExecute = null);

        /// <summary>
        /// Creates a command that runs <paramref name="commands"/> in order.
        /// </summary>
        ICommand CreateCompositeCommand(params ICommand[] commands);
    }
}
