using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.AMCIPConfig.Core.Services
{
    /// <summary>
    /// Provides the file abstraction service.
    /// </summary>
    public interface IFileAbstraction
    {
        /// <summary>
        /// Asynchronously opens a text file, reads all the text in content, and then closes the file.
        /// </summary>
        /// <param name="path">The file path of the text file to read.</param>
        /// <param name="cancellationToken">The token to monitor cancellation requests.</param>
        /// <returns>A task that represents the asynchronous read operation.</returns>
        Task<string> ReadAllTextAsync(string path, CancellationToken cancellationToken = default);

        /// <summary>
        /// Asynchronously creates a new file if <paramref name="path"/> does not exits, writes the specified string to the file,
        /// and then closes the file. If the target file already exists, it is overwritten.
        /// </summary>
        /// <param name="path">The file path of the text file to write.</param>
        /// <param name="content">The text to write to the file.</param>
        /// <param name="cancellationToken">The token to monitor cancellation requests.</param>
        /// <returns>A task that represents the asynchronous write operation.</returns>
        Task WriteAllTextAsync(string path, string content, CancellationToken cancellationToken = default);
    }
}
