using System;
using Ixdalin.AMCIPConfig.Core.Common;
using Microsoft.Extensions.Logging;

namespace Ixdalin.AMCIPConfig
{
    /// <summary>
    /// Writes every error it is handed to the log.
    /// </summary>
    internal sealed class ErrorHandler : IErrorHandler
    {
        private readonly ILogger<ErrorHandler> _logger;

        public ErrorHandler(ILogger<ErrorHandler> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void Handle(Exception exception)
        {
            _logger.LogError(exception, "Unhandled error: {Message}", exception?.Message);
        }
    }
}
