using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.ContextActions;
using DebuggerShared.Misc;
using Microsoft.VisualStudio.Text;

namespace DebuggerShared.QuickActions
{
    /// <summary>Offers the margin items of a document's lines, and says when they change. Every provider is exported as one,
    /// so the quick-actions margin gathers them all.</summary>
    [InheritedExport]
    public interface IMarginItemsProvider
    {
        event EventHandler<MarginItemsChangedEventArgs> MarginItemsChanged;

        IEnumerable<MarginItem> GetMarginItems(string documentFullPath, Span lines);

        void NotifyBufferChanged(string documentFullPath, NormalizedLineSpanCollection lineCollection);
    }
}
