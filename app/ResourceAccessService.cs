using System;
using System.IO;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Services;

namespace Ixdalin.AMCIPConfig
{
    /// <summary>
    /// Gives the path of the help file, which ships beside the program.
    /// </summary>
    internal sealed class ResourceAccessService : IResourceAccessService
    {
        public Task<string> GetHelpFileAsync()
        {
            return Task.FromResult(Path.Combine(AppContext.BaseDirectory, "Help.txt"));
        }
    }
}
