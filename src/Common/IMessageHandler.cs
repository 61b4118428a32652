using System.Threading.Tasks;

namespace Ixdalin.AMCIPConfig.Core.Common
{
    /// <summary>
    /// Defines the <see cref="IMessageHandler{T}" /> interface.
    /// </summary>
    /// <typeparam name="T">A type implementing <see cref="IMessage" />.</typeparam>
    public interface IMessageHandler<T> where T : IMessage
    {
        /// <summary>
        /// Handles <see cref="IMessage"/> asynchronously.
        /// </summary>
        /// <param name="message">An <see cref="IMessage"/> to handle.</param>
        Task HandleAsync(T message);
    }
}
