using System;
using System.Reflection;

namespace SolvaVex.Infrastructure.Common.Events
{
    /// <summary>
    /// An event handler that holds its subscriber weakly: the handler method runs on the subscriber while it lives; once
    /// it was collected, the next event unsubscribes the handler. Disposing it unsubscribes it at once.
    /// </summary>
    public class WeakEventHandler<TArgs> : IDisposable
    {
        private readonly WeakReference _subscriber;
        private readonly MethodInfo _method;
        private readonly Action<EventHandler<TArgs>> _unsubscribe;
        private readonly EventHandler<TArgs> _handler;

        internal WeakEventHandler(EventHandler<TArgs> handler, Action<EventHandler<TArgs>> unsubscribe)
        {
            _subscriber = handler.Target == null ? null : new WeakReference(handler.Target);
            _method = handler.Method;
            _unsubscribe = unsubscribe;
            _handler = Invoke;
        }

        public static implicit operator EventHandler<TArgs>(WeakEventHandler<TArgs> weakHandler)
        {
            return weakHandler._handler;
        }

        public virtual void Dispose()
        {
            _unsubscribe(_handler);
        }

        private void Invoke(object sender, TArgs e)
        {
            object subscriber = _subscriber?.Target;
            if (_subscriber != null && subscriber == null)
            {
                Dispose();
                return;
            }
            try
            {
                _method.Invoke(subscriber, new[] { sender, (object)e });
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException ?? ex;
            }
        }
    }
}
