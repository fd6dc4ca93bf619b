using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Hud.MouseHoverService
{
    /// <summary>
    /// Follows the mouse over each C# editor: when it rests over code, finds the syntax token under it (in the solution's
    /// syntax tree of the file) and hands it to every <see cref="IMouseHoverOverCodeHandler"/>.
    /// </summary>
    [Export(typeof(IWpfTextViewCreationListener))]
    [ContentType("CSharp")]
    [TextViewRole(PredefinedTextViewRoles.Document)]
    internal class MouseHoverOverCodeListener : IWpfTextViewCreationListener
    {
        private readonly IReadOnlyList<IMouseHoverOverCodeHandler> _handlers;
        private readonly IRoslynServices _roslynServices;

        [ImportingConstructor]
        public MouseHoverOverCodeListener([ImportMany] IEnumerable<IMouseHoverOverCodeHandler> handlers, IRoslynServices roslynServices)
        {
            _handlers = handlers.ToList();
            _roslynServices = roslynServices;
        }

        public void TextViewCreated(IWpfTextView textView)
        {
            textView.MouseHover += OnMouseHover;
            textView.Closed += (sender, e) => textView.MouseHover -= OnMouseHover;
        }

        private void OnMouseHover(object sender, MouseHoverEventArgs e)
        {
            var view = e.View as IWpfTextView;
            if (view == null || _handlers.Count == 0 ||
                !view.TextBuffer.Properties.TryGetProperty(typeof(ITextDocument), out ITextDocument document))
            {
                return;
            }

            try
            {
                var tree = _roslynServices.ParseCodeFromFile(document.FilePath);
                if (tree == null || e.Position >= tree.Length)
                {
                    return;
                }

                var token = tree.GetRoot().FindToken(e.Position);
                foreach (var handler in _handlers)
                {
                    try
                    {
                        handler.OnMouseMove(new MousePosData(view, e.Position), e.Position, token, view);
                    }
                    catch (Exception ex)
                    {
                        ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in a mouse hover handler", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error while hovering over code", ex);
            }
        }
    }
}
