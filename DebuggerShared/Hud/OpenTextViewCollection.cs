using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.Infrastructure.ExtensionMethods;

namespace DebuggerShared.Hud
{
    /// <summary>The code editors that are open (the editor tells it of each new one), and the files they show.</summary>
    [Export]
    [Export(typeof(IWpfTextViewCreationListener))]
    [ContentType("code")]
    [TextViewRole(PredefinedTextViewRoles.Document)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OpenTextViewCollection : IWpfTextViewCreationListener
    {
        private readonly List<IWpfTextView> _textViews = new List<IWpfTextView>();

        /// <summary>The text of an open file changed (its full path).</summary>
        public event EventHandler<string> BufferChanged;

        public IEnumerable<IWpfTextView> TextViews => _textViews.ToList();

        public void TextViewCreated(IWpfTextView textView)
        {
            _textViews.Add(textView);
            EventHandler<TextContentChangedEventArgs> onChanged = (s, e) => BufferChanged?.Invoke(this, GetFilePath(textView));
            textView.TextBuffer.Changed += onChanged;
            textView.Closed += (s, e) =>
            {
                textView.TextBuffer.Changed -= onChanged;
                _textViews.Remove(textView);
            };
        }

        /// <summary>The open editors that show <paramref name="filePath"/>.</summary>
        public IEnumerable<IWpfTextView> GetTextViews(string filePath)
        {
            return TextViews.Where(v => filePath.IsSameFileName(GetFilePath(v)));
        }

        public static string GetFilePath(ITextView textView)
        {
            ITextDocument document;
            return textView.TextBuffer.Properties.TryGetProperty(typeof(ITextDocument), out document) ? document.FilePath : null;
        }
    }
}
