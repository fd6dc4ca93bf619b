using System.ComponentModel.Composition;
using System.Windows.Input;
using Microsoft.VisualStudio.Text.Editor;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    /// <summary>Hands the key strokes of an embedded editor's text view to the <see cref="EditorEventAggregator"/>,
    /// where its intellisense controller and its window listen; a listener that handles a key stops it there.</summary>
    public abstract class EditorKeyProcessorProviderBase : IKeyProcessorProvider
    {
        [Import]
        public EditorEventAggregator EventAggregator { get; set; }

        public KeyProcessor GetAssociatedProcessor(IWpfTextView wpfTextView)
        {
            return new EditorKeyProcessor(wpfTextView, EventAggregator);
        }

        private class EditorKeyProcessor : KeyProcessor
        {
            private readonly ITextView _textView;
            private readonly EditorEventAggregator _eventAggregator;

            public EditorKeyProcessor(ITextView textView, EditorEventAggregator eventAggregator)
            {
                _textView = textView;
                _eventAggregator = eventAggregator;
            }

            public override void PreviewKeyDown(KeyEventArgs args) =>
                _eventAggregator.Publish(new EditorPreviewKeyDownEvent(_textView, args, MatchingCharacter(args.Key), IsShiftPressed, IsCtrlPressed));

            public override void KeyDown(KeyEventArgs args) =>
                _eventAggregator.Publish(new EditorKeyDownEvent(_textView, args, MatchingCharacter(args.Key), IsShiftPressed, IsCtrlPressed));

            public override void PreviewKeyUp(KeyEventArgs args) =>
                _eventAggregator.Publish(new EditorPreviewKeyUpEvent(_textView, args, MatchingCharacter(args.Key), IsShiftPressed, IsCtrlPressed));

            public override void KeyUp(KeyEventArgs args) =>
                _eventAggregator.Publish(new EditorKeyUpEvent(_textView, args, MatchingCharacter(args.Key), IsShiftPressed, IsCtrlPressed));

            private static bool IsShiftPressed => Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);

            private static bool IsCtrlPressed => Keyboard.Modifiers.HasFlag(ModifierKeys.Control);

            // The character a key types on a US keyboard, where completion cares about it.
            private static char? MatchingCharacter(Key key)
            {
                bool shift = IsShiftPressed;
                if (key >= Key.A && key <= Key.Z)
                {
                    char letter = (char)('a' + (key - Key.A));
                    return shift ? char.ToUpperInvariant(letter) : letter;
                }
                if (key >= Key.D0 && key <= Key.D9 && !shift)
                {
                    return (char)('0' + (key - Key.D0));
                }
                if (key >= Key.NumPad0 && key <= Key.NumPad9)
                {
                    return (char)('0' + (key - Key.NumPad0));
                }
                switch (key)
                {
                    case Key.OemPeriod:
                    case Key.Decimal:
                        return shift ? '>' : '.';
                    case Key.Space:
                        return ' ';
                    case Key.D9:
                        return '(';
                    case Key.D0:
                        return ')';
                    case Key.OemOpenBrackets:
                        return shift ? '{' : '[';
                    case Key.OemCloseBrackets:
                        return shift ? '}' : ']';
                    case Key.OemComma:
                        return shift ? '<' : ',';
                    case Key.OemMinus:
                        return shift ? '_' : '-';
                    case Key.OemPlus:
                        return shift ? '+' : '=';
                    default:
                        return null;
                }
            }
        }
    }
}
