using System;
using System.Collections.Generic;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    /// <summary>A key event of the embedded editor, with whether a completion session was open when it came,
    /// and the objects the intellisense controller attached to it (its completion session).</summary>
    public class IntellisenseSessionEventData : EditorKeyEvent
    {
        public enum Kind
        {
            KeyDown,
            KeyUp,
            PreviewKeyDown,
            PreviewKeyUp
        }

        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public IntellisenseSessionEventData(EditorKeyEvent keyEvent, bool hasActiveCompletionSession, Kind eventKind)
            : base(keyEvent.RelatedTextView, keyEvent.OriginalArgs, keyEvent.MatchingCharacter, keyEvent.IsShiftPressed, keyEvent.IsCtrlPressed)
        {
            HasActiveCompletionSession = hasActiveCompletionSession;
            EventKind = eventKind;
        }

        public Kind EventKind { get; }

        public bool HasActiveCompletionSession { get; }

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
