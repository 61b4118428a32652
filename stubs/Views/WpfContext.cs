// Stands in for the WPF views: the UI thread's dispatcher, which the console does not have.
using System;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Contracts;

namespace Ixdalin.AMCIPConfig.Views
{
    /// <summary>
    /// Runs the action at once on the calling thread, one action at a time as the UI thread does.
    /// </summary>
    internal sealed class WpfContext : IWpfContext
    {
        private static readonly object Gate = new object();

        public Task InvokeAsync(Action action)
        {
            lock (Gate)
            {
                action();
            }

            return Task.CompletedTask;
        }
    }
}
