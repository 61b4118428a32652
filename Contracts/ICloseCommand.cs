using System.Windows.Input;

namespace Ixdalin.AMCIPConfig.Contracts
{
    /// <summary>
    /// Command that closes the view it is executed from.
    /// </summary>
    public interface ICloseCommand : ICommand
    {
    }
}
