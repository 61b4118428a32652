/*
 * Walks an exception and its InnerException chain, outermost first.
 */
using System;
using System.Collections.Generic;

namespace Ixdalin.AMCIPConfig.Core.Extensions
{
    public static class ExceptionExtensions
    {
        public static IEnumerable<Exception> FlattenExceptions(this Exception exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            var currentException = exception;
            // As an iterator, the null check above runs on first enumeration, not at the call.
            // Only InnerException is followed, so an AggregateException yields just its first
            // inner exception.
            do
            {
                yield return currentException;
                currentException = currentException.InnerException;
            } while (currentException != null);
        }
    }
}
