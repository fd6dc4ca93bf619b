using System;
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using EnvDTE;

namespace SolvaVex.DebuggerSharedPro.Services
{
    /// <summary>Tells which source file was edited, from the text editor's line changes.</summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class BufferChangedListener
    {
        // The DTE raises events only while its event object is referenced.
        private TextEditorEvents _textEditorEvents;

        public event EventHandler<BufferChangedEventArgs> BufferChanged = delegate { };

        [ImportingConstructor]
        public BufferChangedListener()
        {
            try
            {
                _textEditorEvents = VisualStudioServices.Dte.Events.TextEditorEvents;
                _textEditorEvents.LineChanged += OnLineChanged;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        private void OnLineChanged(TextPoint startPoint, TextPoint endPoint, int hint)
        {
            string filePath = startPoint?.Parent?.Parent?.FullName;
            if (!string.IsNullOrEmpty(filePath))
            {
                BufferChanged(this, new BufferChangedEventArgs(filePath));
            }
        }
    }
}
