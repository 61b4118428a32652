namespace Ixdalin.AMCIPConfig.Contracts
{
    /// <summary>
    /// Tells the view to query the commands' CanExecute again.
    /// </summary>
    public interface ICommandManager
    {
        /// <summary>
        /// Raises CanExecuteChanged for the bound commands.
        /// </summary>
        void RaiseCanExecuteChanged();
    }
}
