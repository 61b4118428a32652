/*
 * Runs a task without awaiting it at the call site, passing any exception it raises to an optional
 * error handler.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Common;

namespace Ixdalin.AMCIPConfig.Core.Extensions
{
    internal static class TaskExtensions
    {
        public static async void FireAndForgetSafeAsync(this Task task, bool continueOnCapturedContext = false, IErrorHandler errorHandler = null)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            try
            {
                // With the default of false, the handler may run on a thread-pool thread. Without
                // a handler, the exception is swallowed.
                await task.ConfigureAwait(continueOnCapturedContext);
            }
            catch (Exception ex)
            {
                errorHandler?.Handle(ex);
            }
        }
    }
}
