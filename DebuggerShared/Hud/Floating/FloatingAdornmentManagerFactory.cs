using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.Hud.Floating
{
    /// <summary>
    /// Gives each text view the manager of a HUD feature's floating adornments (one per view and key, on the feature's
    /// adornment layer, which the subclass defines).
    /// </summary>
    public abstract class FloatingAdornmentManagerFactory : IWpfTextViewCreationListener
    {
        private readonly string _key;
        private readonly string _layerName;

        protected FloatingAdornmentManagerFactory(string key, string layerName)
        {
            _key = key;
            _layerName = layerName;
        }

        public void TextViewCreated(IWpfTextView textView)
        {
            GetManager(textView);
        }

        public FloatingAdornmentManager GetManager(IWpfTextView textView)
        {
            return textView.Properties.GetOrCreateSingletonProperty(_key, () => new FloatingAdornmentManager(textView, _layerName));
        }
    }
}
