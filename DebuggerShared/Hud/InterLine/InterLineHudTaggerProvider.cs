using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;

namespace DebuggerShared.Hud.InterLine
{
    /// <summary>
    /// Gives the editor the inter-line tagger of a HUD feature for each text view (one per view and key, kept in the
    /// view's properties); the feature's visualization adds its tags to it.
    /// </summary>
    public abstract class InterLineHudTaggerProvider : IViewTaggerProvider
    {
        private readonly string _key;

        protected InterLineHudTaggerProvider(string key)
        {
            _key = key;
        }

        public ITagger<T> CreateTagger<T>(ITextView textView, ITextBuffer buffer) where T : ITag
        {
            if (buffer != textView.TextBuffer)
            {
                return null;
            }
            return GetTagger(textView) as ITagger<T>;
        }

        /// <summary>The tagger of <paramref name="textView"/>, made the first time it is asked for.</summary>
        public InterLineHudTagger GetTagger(ITextView textView)
        {
            return textView.Properties.GetOrCreateSingletonProperty(_key, () => new InterLineHudTagger(textView));
        }
    }
}
