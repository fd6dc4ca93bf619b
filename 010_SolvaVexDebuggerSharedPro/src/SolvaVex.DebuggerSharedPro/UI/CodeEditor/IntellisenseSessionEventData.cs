using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    /// <summary>A key event of the embedded editor, with whether a completion session was open when it came,
    /// and the objects the intellisense controller attached to it (its completion session).</summary>
    public class IntellisenseSessionEventData : EditorEventBase
    {
        public enum Kind
        {
            KeyDown,
            KeyUp,
            PreviewKeyDown,
            PreviewKeyUp
        }

        private readonly EditorKeyEvent _keyEvent;
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public IntellisenseSessionEventData(EditorKeyEvent keyEvent, bool hasActiveCompletionSession, Kind eventKind)
            : base(keyEvent.RelatedTextView)
        {
            _keyEvent = keyEvent;
            HasActiveCompletionSession = hasActiveCompletionSession;
            EventKind = eventKind;
        }

        public Kind EventKind { get; }

        public bool HasActiveCompletionSession { get; }

        public EditorKeyEvent KeyEvent => _keyEvent;

        public Key Key => _keyEvent.Key;

        public bool Handled
        {
            get => _keyEvent.Handled;
            set => _keyEvent.Handled = value;
        }

        public IntellisenseSessionEventData AddInstance<T>(T instance)
        {
            _instances[typeof(T)] = instance;
            return this;
        }

        public T GetInstance<T>()
        {
            return _instances.TryGetValue(typeof(T), out object instance) ? (T)instance : default(T);
        }
    }
}
