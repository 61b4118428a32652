// Stands in for the WPF views: the command that closes a dialog's window.
using System;
using Ixdalin.AMCIPConfig.Contracts;

namespace Ixdalin.AMCIPConfig.Views
{
    /// <summary>
    /// Closes the innermost open console view.
    /// </summary>
    internal sealed class CloseCommand : ICloseCommand
    {
        private readonly ConsoleView _view;

        public CloseCommand(ConsoleView view)
        {
            _view = view ?? throw new ArgumentNullException(nameof(view));
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _view.CloseInnermost();
    }
}
