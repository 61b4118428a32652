// Stands in for the WPF views: WPF's command manager, which asks the bound commands again
// whether they can run.
using Ixdalin.AMCIPConfig.Contracts;

namespace Ixdalin.AMCIPConfig.Views
{
    /// <summary>
    /// The console view asks each command's <c>CanExecute</c> whenever it shows or runs it, so
    /// there is nothing to tell it here.
    /// </summary>
    internal sealed class CommandManager : ICommandManager
    {
        public void RaiseCanExecuteChanged()
        {
        }
    }
}
