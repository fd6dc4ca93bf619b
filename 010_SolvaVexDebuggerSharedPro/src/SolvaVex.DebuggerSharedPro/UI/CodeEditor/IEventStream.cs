/*
 * Gives a subscriber, marked not null by its annotation, an observable of editor events of type
 * TEvent.
 */
using JetBrains.Annotations;
using System;
using System.Reactive.Linq;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    public interface IEventStream<TEvent> where TEvent : EditorEventBase
    {
        IObservable<TEvent> AsWeakEventStreamFor([NotNull] object subscriber);
    }
}
