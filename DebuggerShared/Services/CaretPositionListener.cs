using System.ComponentModel.Composition;
using DebuggerShared.Services.EventArgs;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Services
{
    /// <summary>Follows the caret of each C# code editor and tells <see cref="VisualStudioEvents.CaretPositionChanged"/> where it moves.</summary>
    [Export(typeof(IWpfTextViewCreationListener))]
    [ContentType("CSharp")]
    [TextViewRole(PredefinedTextViewRoles.Document)]
    internal class CaretPositionListener : IWpfTextViewCreationListener
    {
        private readonly IVsEditorAdaptersFactoryService _editorAdapters;

        [ImportingConstructor]
        public CaretPositionListener(IVsEditorAdaptersFactoryService editorAdapters)
        {
            _editorAdapters = editorAdapters;
        }

        public void TextViewCreated(IWpfTextView textView)
        {
            textView.Caret.PositionChanged += OnCaretPositionChanged;
            textView.Closed += (sender, e) => textView.Caret.PositionChanged -= OnCaretPositionChanged;
        }

        private void OnCaretPositionChanged(object sender, CaretPositionChangedEventArgs e)
        {
            var view = _editorAdapters.GetViewAdapter(e.TextView);
            if (view == null)
            {
                return;
            }

            var point = e.NewPosition.BufferPosition;
            var line = point.GetContainingLine();
            VisualStudioEvents.RaiseCaretPositionChanged(new CaretPositionEventArgs(view, new DebuggerPosition(line.LineNumber + 1, point.Position - line.Start.Position + 1)));
        }
    }
}
