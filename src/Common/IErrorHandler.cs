using System;

namespace Ixdalin.AMCIPConfig.Core.Common
{
    /// <summary>
    /// Defines the <see cref="IErrorHandler" /> interface.
    /// </summary>
    public interface IErrorHandler
    {
        /// <summary>
        /// Handle exception.
        /// </summary>
        /// <param name="exception">The exception to handle.</param>
        void Handle(Exception exception);
    }
}
