using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.ContextActions;
using DebuggerShared.Misc;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using EnvDTE;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.QuickActions
{
    /// <summary>
    /// Gathers the margin items of every <see cref="IMarginItemsProvider"/> into one glyph per line for the quick-actions
    /// margin, and tells the margins when the providers' items or the debugger's mode change.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ContextActionsVisualizationController
    {
        private readonly IEnumerable<IMarginItemsProvider> _providers;
        private readonly DebugController _debugController;

        [ImportingConstructor]
        public ContextActionsVisualizationController([ImportMany] IEnumerable<IMarginItemsProvider> providers, DebugController debugController)
        {
            _providers = providers;
            _debugController = debugController;
            foreach (IMarginItemsProvider provider in _providers)
            {
                provider.MarginItemsChanged += (sender, e) => ContextActionsChanged?.Invoke(this, e);
            }
            _debugController.BreakStateChanged += (sender, e) => DebugModeChanged?.Invoke(this, EventArgs.Empty);
            _debugController.EnterRunMode += (sender, e) => DebugModeChanged?.Invoke(this, EventArgs.Empty);
            _debugController.EnterDesignMode += (sender, e) => DebugModeChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler DebugModeChanged;

        public event EventHandler<MarginItemsChangedEventArgs> ContextActionsChanged;

        /// <summary>The debugger's mode, as the margin items name it.</summary>
        public VisualStudioMode VisualStudioMode
        {
            get
            {
                switch (_debugController.CurrentDebuggerMode)
                {
                    case dbgDebugMode.dbgBreakMode:
                        return VisualStudioMode.BreakMode;
                    case dbgDebugMode.dbgRunMode:
                        return VisualStudioMode.RunMode;
                    default:
                        return VisualStudioMode.DesignMode;
                }
            }
        }

        /// <summary>One glyph per line of <paramref name="lines"/> (counted from 1) that some provider offers actions for: the most important item of the line.</summary>
        public IEnumerable<ContextActionsViewModel> GetMarginItems(string documentFullPath, NormalizedLineSpanCollection lines)
        {
            return lines
                .SelectMany(span => _providers.SelectMany(provider => GetProviderItems(provider, documentFullPath, span)))
                .Where(item => item.MenuItemViewModels.Any())
                .GroupBy(item => item.LineNumber)
                .Select(lineItems => new ContextActionsViewModel(lineItems.OrderByDescending(item => item.Priority).First()));
        }

        public void NotifyProvidersBufferChanged(string documentFullPath, NormalizedLineSpanCollection lines)
        {
            foreach (IMarginItemsProvider provider in _providers)
            {
                provider.NotifyBufferChanged(documentFullPath, lines);
            }
        }

        private static IEnumerable<MarginItem> GetProviderItems(IMarginItemsProvider provider, string documentFullPath, Microsoft.VisualStudio.Text.Span lines)
        {
            try
            {
                return provider.GetMarginItems(documentFullPath, lines).ToList();
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Margin items provider failed", e);
                return Enumerable.Empty<MarginItem>();
            }
        }
    }
}
