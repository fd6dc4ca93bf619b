// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): the editor's options that the code sets, shared by
// the editor and its text view, which underlines the links it finds while they are on.
using System.ComponentModel;

namespace ICSharpCode.AvalonEdit
{
    public class TextEditorOptions : INotifyPropertyChanged
    {
        private bool _enableHyperlinks = true;
        private bool _enableEmailHyperlinks = true;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Whether web addresses in the text are shown as links.</summary>
        public bool EnableHyperlinks
        {
            get => _enableHyperlinks;
            set => Set(ref _enableHyperlinks, value, nameof(EnableHyperlinks));
        }

        /// <summary>Whether e-mail addresses in the text are shown as links.</summary>
        public bool EnableEmailHyperlinks
        {
            get => _enableEmailHyperlinks;
            set => Set(ref _enableEmailHyperlinks, value, nameof(EnableEmailHyperlinks));
        }

        private void Set(ref bool field, bool value, string propertyName)
        {
            if (field == value)
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
