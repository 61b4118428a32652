using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.AMCIPConfig.Core.Services;

namespace Ixdalin.AMCIPConfig
{
    /// <summary>
    /// Reads and writes text files on disk.
    /// </summary>
    internal sealed class FileAbstraction : IFileAbstraction
    {
        public Task<string> ReadAllTextAsync(string path, CancellationToken cancellationToken = default)
        {
            return File.ReadAllTextAsync(path, cancellationToken);
        }

        public Task WriteAllTextAsync(string path, string content, CancellationToken cancellationToken = default)
        {
            return File.WriteAllTextAsync(path, content, cancellationToken);
        }
    }
}
