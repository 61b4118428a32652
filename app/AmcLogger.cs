using System;
using Ixdalin.Net.Amc.Communications;
using Microsoft.Extensions.Logging;

namespace Ixdalin.AMCIPConfig
{
    /// <summary>
    /// Writes the communication library's requests to the program's log.
    /// </summary>
    internal sealed class AmcLogger : IAmcLogger
    {
        private readonly ILogger<AmcLogger> _logger;

        public AmcLogger(ILogger<AmcLogger> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void Log(string message)
        {
            _logger.LogInformation("{Message}", message);
        }
    }
}
