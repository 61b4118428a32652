using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.AMCIPConfig.Core.Extensions;

namespace Ixdalin.AMCIPConfig.Core.Common
{
    /// <summary>
    /// Hands each published message to every <see cref="IMessageHandler{T}"/> registered for its
    /// type; a handler's fault goes to the error handler, never to the publisher.
    /// </summary>
    internal sealed class Messenger : IMessenger
    {
        private readonly IErrorHandler _errorHandler;
        private readonly Dictionary<Type, List<object>> _subscribers = new Dictionary<Type, List<object>>();

        public Messenger(IErrorHandler errorHandler)
        {
            _errorHandler = errorHandler ?? throw new ArgumentNullException(nameof(errorHandler));
        }

        public void Register<T>(IMessageHandler<T> subscriber) where T : IMessage
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException(nameof(subscriber));
            }

            lock (_subscribers)
            {
                if (!_subscribers.TryGetValue(typeof(T), out var handlers))
                {
                    _subscribers[typeof(T)] = handlers = new List<object>();
                }

                if (!handlers.Contains(subscriber))
                {
                    handlers.Add(subscriber);
                }
            }
        }

        public bool Unregister<T>(IMessageHandler<T> subscriber) where T : IMessage
        {
            lock (_subscribers)
            {
                return _subscribers.TryGetValue(typeof(T), out var handlers) && handlers.Remove(subscriber);
            }
        }

        public bool UnregisterAll(object subscriber)
        {
            lock (_subscribers)
            {
                // Non-short-circuit OR, so the subscriber leaves every list it is in.
                return _subscribers.Values.Aggregate(false, (removed, handlers) => handlers.Remove(subscriber) | removed);
            }
        }

        public void Publish<T>(T message) where T : IMessage
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            List<IMessageHandler<T>> handlers;
            lock (_subscribers)
            {
                // A copy, so handlers may register or unregister while the message is handed on.
                handlers = _subscribers.TryGetValue(typeof(T), out var subscribers)
                    ? subscribers.Cast<IMessageHandler<T>>().ToList()
                    : new List<IMessageHandler<T>>();
            }

            foreach (var handler in handlers)
            {
                try
                {
                    handler.HandleAsync(message).FireAndForgetSafeAsync(false, _errorHandler);
                }
                catch (Exception exception)
                {
                    _errorHandler.Handle(exception);
                }
            }
        }
    }
}
