/*
 * Offers an exception-trail margin item on the caret line, following the caret context finder.
 * Each ContextCreated stores a new exception context holding the debugger mode, along with the
 * caret line. While a context is stored, GetMarginItems builds a fresh item on every call. Clear,
 * which the caret margin provider calls on ContextDestroyed, drops the context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions;
using DebuggerShared.Misc;
using DebuggerShared.QuickActions;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Factory;
using Microsoft.VisualStudio.Text;

namespace SolvaVex.DebuggerSharedPro.ContextActions.Exceptions
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ExceptionsMarginItemProvider : ContextActionsProvider<ExceptionContextData>, IMarginItemsProvider
    {
        public event EventHandler<MarginItemsChangedEventArgs> MarginItemsChanged = (a, b) => { };

        /// <summary>
        /// Priority 10000, ten times the caret margin item's 1000.
        /// </summary>
        private const int Priority = 10000;
        private ExceptionContextData _context;
        private int _lineNumber;

        [ImportingConstructor]
        protected ExceptionsMarginItemProvider(CaretContextFinder caretContextFinder, [ImportMany] IEnumerable<IMenuItemBuilder<ExceptionContextData>> menuItemBuilders) : base(menuItemBuilders)
        {
            try
            {
                caretContextFinder.ContextCreated += OnCaretContextCreated;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public IEnumerable<MarginItem> GetMarginItems(string documentFullPath, Span lines)
        {
            if(_context == null)
                yield break;
            // No document path is stored, so the item is built for whichever document is asked
            // about whenever its span holds the stored line.
            if (lines.Contains(_lineNumber))
                yield return CreateMarginItem(_context, Priority, _lineNumber, documentFullPath, "ExceptionTrail", VisualStudioMode.SafeMode);
        }

        public void NotifyBufferChanged(string documentFullPath, NormalizedLineSpanCollection lineCollection)
        {
        }

        private void OnCaretContextCreated(object sender, CaretContextChangedEventArgs e)
        {
            _context = new ExceptionContextData(SolvaVexContext.Exceptions)
            {
                DebugMode = e.Context.Mode
            };
            _lineNumber = e.Context.CaretLocation.Line;
        }

        /// <summary>
        /// Only the context is dropped. The line number stays, but it is ignored until a new
        /// context is stored.
        /// </summary>
        public void Clear()
        {
            _context = null;
        }
    }
}
