/*
 * Routes editor events to listeners by event type and by text view. Publish finds or creates the
 * stream for the event's related view and pushes the event into it. GetEvent returns that same
 * stream for a view, so publishers and listeners meet on one hot stream. Streams sit in
 * ConditionalWeakTables keyed by the view, so a table entry alone does not keep a view alive.
 * AsWeakEventStreamFor puts a shim between the stream and a subscriber object; the shim holds the
 * subscriber weakly and drops its source subscription once that object is gone.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;
using System.Reactive.Subjects;
using System.Reactive.Linq;

using Microsoft.VisualStudio.Text.Editor;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    [Export]
    public sealed class EditorEventAggregator
    {
        public void Publish<TEvent>(TEvent eventData) where TEvent : EditorEventBase
        {
            EventStream<TEvent>.Publish(eventData);
        }

        public IEventStream<TEvent> GetEvent<TEvent>(ITextView forTextView) where TEvent : EditorEventBase
        {
            return EventStream<TEvent>.Get(forTextView);
        }

        private class EventStream<TEvent> : IEventStream<TEvent> where TEvent : EditorEventBase
        {
            private readonly ISubject<TEvent> _eventsSource;
            private readonly IObservable<TEvent> _events;

            /// <summary>
            /// One stream per view for this event type; the table holds its view keys weakly.
            /// </summary>
            private static readonly
                ConditionalWeakTable<ITextView, EventStream<TEvent>> Values =
                    new ConditionalWeakTable<ITextView, EventStream<TEvent>>();

            private EventStream(ITextView forTextView)
            {
                _eventsSource = new Subject<TEvent>();
                // Only events for this view pass the filter. Publish plus Connect makes the stream
                // hot at once, so events published before anyone subscribes are not replayed.
                var events = _eventsSource.Where(ev => ev.RelatedTextView == forTextView).Publish();
                events.Connect();
                _events = events;
            }

            private static EventStream<TEvent> GetOrAdd(ITextView forTextView)
            {
                // The stream is created the first time a view is used, whether that happens
                // through Publish or through Get.
                return Values.GetValue(forTextView, textView => new EventStream<TEvent>(textView));
            }

            public static void Publish(TEvent eventData)
            {
                var eventStream = GetOrAdd(eventData.RelatedTextView);
                eventStream._eventsSource.OnNext(eventData);
            }

            public static EventStream<TEvent> Get(ITextView forTextView)
            {
                return GetOrAdd(forTextView);
            }

            /// <summary>
            /// Keyed only by the subscriber object and shared by the streams of every view for this
            /// event type, so repeated calls with the same subscriber return the first shim created
            /// for it.
            /// </summary>
            private static readonly
                ConditionalWeakTable<object, IObservable<TEvent>> ShimsBySubscriberInstance =
                    new ConditionalWeakTable<object, IObservable<TEvent>>();

            public IObservable<TEvent> AsWeakEventStreamFor(object subscriber)
            {
                if (subscriber == null) throw new ArgumentNullException("subscriber");

                return ShimsBySubscriberInstance.GetValue(subscriber,
                    s => WeakSubscriptionShim<TEvent>.Create(s, _events));
            }
        }

        /// <summary>
        /// Sits between the source stream and the real observers. It subscribes to the source as
        /// soon as it is built and forwards notifications through its own subject while the
        /// subscriber object is alive.
        /// </summary>
        private class WeakSubscriptionShim<T> : IObserver<T>, IObservable<T>, IDisposable
        {
            // WeakReference used to store the subscriber object (the one that subscribed to this observable) 
            // to allow it to be garbage collected
            private readonly WeakReference _subscriberReference;

            // This is how we say that we are unsubscribing from the source observable when the subscriber gets garbage collected
            private readonly IDisposable _thisSubscription;

            // All notifications are sent to this subject that forwards all events to the actual subscribers
            private readonly ISubject<T> _subject;

            private WeakSubscriptionShim(object subscriber, IObservable<T> observable)
            {
                _subject = new Subject<T>();
                _subscriberReference = new WeakReference(subscriber);
                // From here the source references the shim until this subscription is disposed.
                _thisSubscription = observable.Subscribe(this);
            }

            public static IObservable<T> Create(object forSubscriber, IObservable<T> originalObservable)
            {
                var shim = new WeakSubscriptionShim<T>(forSubscriber, originalObservable);
                return shim;
            }

            void IObserver<T>.OnNext(T value)
            {
                // Whether the subscriber is alive is checked only when an event arrives. So a
                // collected subscriber's source subscription is dropped on the next event, not at
                // collection time.
                if (_subscriberReference.Target != null)
                {
                    try
                    {
                        _subject.OnNext(value);
                    }
                    catch (Exception ex)
                    {
                        // An exception thrown by a downstream observer is passed on as OnError,
                        // and the shim stops listening to the source.
                        _subject.OnError(ex);
                        _thisSubscription.Dispose();
                    }
                }
                else
                {
                    _thisSubscription.Dispose();
                }
            }

            void IObserver<T>.OnError(Exception error)
            {
                if (_subscriberReference.Target != null)
                {
                    _subject.OnError(error);
                }
                // After the source fails, the shim unsubscribes whether or not the subscriber is
                // still alive.
                _thisSubscription.Dispose();
            }

            void IObserver<T>.OnCompleted()
            {
                if (_subscriberReference.Target != null)
                {
                    try
                    {
                        _subject.OnCompleted();
                    }
                    catch (Exception ex)
                    {
                        _subject.OnError(ex);
                        _thisSubscription.Dispose();
                    }
                }
                // Completion always ends the source subscription, even when the subscriber is
                // already gone.
                _thisSubscription.Dispose();
            }

            void IDisposable.Dispose()
            {
                _thisSubscription.Dispose();
                // Clearing the target sends any later notification down the branch where the
                // subscriber is treated as gone.
                _subscriberReference.Target = null;
            }

            IDisposable IObservable<T>.Subscribe(IObserver<T> observer)
            {
                // Observers attach to the shim's subject and never directly to the source.
                return _subject.Subscribe(observer);
            }
        }
    }
}
