using System;

namespace SolvaVex.Infrastructure.Common.Events
{
    /// <summary>
    /// A weak handler (see <see cref="WeakEventHandler{TArgs}"/>) of an event of plain <see cref="EventHandler"/>: it
    /// converts to the handler to add to the event, and disposing it takes that handler off the event.
    /// </summary>
    public class WeakEventHandler : WeakEventHandler<EventArgs>
    {
        private readonly Action<EventHandler> _unsubscribe;
        private readonly EventHandler _handler;

        // The base never unsubscribes by itself: Dispose (which it calls once the subscriber was collected) is this class's.
        internal WeakEventHandler(EventHandler handler, Action<EventHandler> unsubscribe)
            : base((EventHandler<EventArgs>)Delegate.CreateDelegate(typeof(EventHandler<EventArgs>), handler.Target, handler.Method), null)
        {
            _unsubscribe = unsubscribe;
            EventHandler<EventArgs> invoke = this;
            _handler = (sender, e) => invoke(sender, e);
        }

        public static implicit operator EventHandler(WeakEventHandler weakHandler)
        {
            return weakHandler._handler;
        }

        public override void Dispose()
        {
            _unsubscribe(_handler);
        }
    }
}
