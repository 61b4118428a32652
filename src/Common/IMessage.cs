namespace Ixdalin.AMCIPConfig.Core.Common
{
    /// <summary>
    /// Marks a message that <see cref="IMessenger"/> hands to its <see cref="IMessageHandler{T}"/> subscribers.
    /// </summary>
    public interface IMessage
    {
    }
}
