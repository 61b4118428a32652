namespace Ixdalin.AMCIPConfig.Core.Common
{
    /// <summary>
    /// Defines the <see cref="IMessenger" /> interface.
    /// </summary>
    /// <remarks>In essence Messenger - or mediator - pattern - helps in scenarios where 
    /// sharing an information between different classes or layers is required, 
    /// while decoupling from the details of the implementation of a domain logic.
    /// </remarks>
    public interface IMessenger
    {
        /// <summary>
        /// Registers subscriber.
        /// </summary>
        /// <param name="subscriber">A subscriber (generally a view model).</param>
        /// <remarks>
        /// Classes and instances, where subscriber is registered, must call <see cref="Unregister{T}"/>.
        /// This method supports early binding - desired for error handling.
        /// Method <see cref="Unregister{T}"/> does not throw if it is called without
        /// registering subscriber.
        /// </remarks>
        void Register<T>(IMessageHandler<T> subscriber) where T : IMessage;

        /// <summary>
        /// Unregisters subscriber.
        /// </summary>
        /// <param name="subscriber">A subscriber (generally a view model).</param>
        /// <typeparam name="T">A type implementing <see cref="IMessage" />.</typeparam>
        /// <returns>
        /// <see langword="true"/> if the subscriber was unregistered; otherwise, <see langword="false"/>.
        /// </returns>
        bool Unregister<T>(IMessageHandler<T> subscriber) where T : IMessage;

        /// <summary>
        /// Unregisters all types of subscribers.
        /// </summary>
        /// <param name="subscriber">An object containing <see cref="IMessageHandler{T}"/> implementation, with type of T as the target.</param>
        /// <returns>
        /// <see langword="true"/> if the subscriber was unregistered; otherwise, <see langword="false"/>.
        /// </returns>
        bool UnregisterAll(object subscriber);

        /// <summary>
        /// Notifies all subscribers with <paramref name="message"/> for the type of <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">A message type.</typeparam>
        /// <param name="message">A message to publish.</param>
        void Publish<T>(T message) where T : IMessage;
    }
}
