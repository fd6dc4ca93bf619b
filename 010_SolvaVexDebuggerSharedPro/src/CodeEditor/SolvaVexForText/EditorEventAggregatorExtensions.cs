/*
 * Adds a subscription helper for key events that marks each event as handled after the callback
 * has run. Disposing the returned handle ends the subscription.
 */
using System;
using System.Reactive;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    public static class EditorEventAggregatorExtensions
    {
        public static IDisposable SubscribeWithHandling<T>(this IObservable<T> @this, Action<T> subscriber) where T : EditorKeyEvent
        {
            return new Handler<T>(@this, subscriber);
        }

        private sealed class Handler<T> : IDisposable where T: EditorKeyEvent
        {
            private readonly Action<T> _subscriber;
            private readonly IDisposable _subscription;

            public Handler(IObservable<T> eventDataStream, Action<T> subscriber)
            {
                _subscriber = subscriber;
                _subscription = eventDataStream.Subscribe(Handle);
            }

            private void Handle(T data)
            {
                _subscriber.Invoke(data);
                // Handled is set only after the callback returns, so if the callback throws, the
                // event is never marked handled.
                data.Handled = true;
            }

            public void Dispose()
            {
                _subscription.Dispose();
            }
        }
    }
}
