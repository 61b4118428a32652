/*
 * Base for view models; every subclass must implement Dispose.
 */
using Ixdalin.AMCIPConfig.Contracts.Common;

namespace Ixdalin.AMCIPConfig.Core.ViewModels
{
    public abstract class ViewModel : BindableBase, IViewModel
    {
        public abstract void Dispose();
    }
}
