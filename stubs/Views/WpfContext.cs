// Stands in for the WPF views: the UI thread's dispatcher, which the console does not have.
using System;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Contracts;

namespace Ixdalin.AMCIPConfig.Views
{
    /// <summary>
    /// Runs the action at once on the calling thread.
    /// </summary>
    internal sealed class WpfContext : IWpfContext
    {
        public Task InvokeAsync(Action action)
        {
            action();
            return Task.CompletedTask;
        }
    }
}
