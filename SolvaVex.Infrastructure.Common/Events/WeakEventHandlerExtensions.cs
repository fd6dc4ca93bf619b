using System;

namespace SolvaVex.Infrastructure.Common.Events
{
    public static class WeakEventHandlerExtensions
    {
        /// <summary>
        /// A handler for an event of a longer-lived object that does not keep <paramref name="subscriber"/> alive;
        /// <paramref name="unsubscribe"/> takes the handler off the event.
        /// </summary>
        public static WeakEventHandler<TArgs> CreateWeakHandler<TSubscriber, TArgs>(this TSubscriber subscriber,
            EventHandler<TArgs> handler, Action<EventHandler<TArgs>> unsubscribe) where TSubscriber : class
        {
            return new WeakEventHandler<TArgs>(handler, unsubscribe);
        }

        /// <summary>The same for an event of plain <see cref="EventHandler"/>.</summary>
        public static WeakEventHandler CreateWeakHandler<TSubscriber>(this TSubscriber subscriber,
            EventHandler handler, Action<EventHandler> unsubscribe) where TSubscriber : class
        {
            return new WeakEventHandler(handler, unsubscribe);
        }
    }
}
