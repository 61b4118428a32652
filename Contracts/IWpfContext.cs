using System;
using System.Threading.Tasks;

namespace Ixdalin.AMCIPConfig.Contracts
{
    /// <summary>
    /// Runs actions on the UI context.
    /// </summary>
    public interface IWpfContext
    {
        /// <summary>
        /// Runs <paramref name="action"/> on the UI context; the task completes when it has run.
        /// </summary>
        Task InvokeAsync(Action action);
    }
}
