/*
 * Registers a quick-info source for every C# text buffer that may dismiss the editor's hover
 * quick-info session. For each session it asks the data-tip provider from the component model
 * whether data tips should be avoided and dismisses the session if so; it never adds content.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.DataTip_replacement;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;

namespace Visualizer2010.Misc
{
    [Export(typeof(IQuickInfoSourceProvider))]
    [Name("disable quick info")]
    [ContentType("csharp")]
    internal class DisableQuickInfoSourceProvider : IQuickInfoSourceProvider
    {
        public IQuickInfoSource TryCreateQuickInfoSource(ITextBuffer textBuffer)
        {
            return new CancelingQuickInfoSource();
        }
    }

    internal class CancelingQuickInfoSource : IQuickInfoSource
    {
        public void AugmentQuickInfoSession(IQuickInfoSession session, IList<object> quickInfoContent, out ITrackingSpan applicableToSpan)
        {
            // Setting the out span first covers every return path, including the early one.
            applicableToSpan = null;

            // Without the component model, the session is left alone.
            if (VisualStudioServices.ComponentModel == null) return;
            var dataTipProviderFactory = VisualStudioServices.ComponentModel.GetService<DataTipProviderFactory>();
            var dataTipProvider = dataTipProviderFactory.GetDataTipProvider();
            if (dataTipProvider.AvoidShowingDataTip)
                session.Dismiss();
        }

        public void Dispose()
        {
        }
    }
}
