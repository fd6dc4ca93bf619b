using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DebuggerShared.Visualizer.StatementsVisualization
{
    /// <summary>
    /// Hides, and shows again, what Visual Studio draws over a piece of code: the coloured line markers of its text
    /// buffer there (the debugger's current statement, breakpoints) and the editor's current line highlight.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TextMarkerHelper
    {
        private const uint ColoredStyles = (uint)(MARKERVISUAL.MV_COLOR_ALWAYS | MARKERVISUAL.MV_COLOR_LINE_IF_NO_MARGIN | MARKERVISUAL.MV_COLOR_SPAN_IF_ZERO_LENGTH);

        /// <summary>A line marker whose colour was taken away, with the visual style it had.</summary>
        public class HiddenTextMarker
        {
            public HiddenTextMarker(IVsTextLineMarker marker, uint visualStyle)
            {
                Marker = marker;
                VisualStyle = visualStyle;
            }

            public IVsTextLineMarker Marker { get; }

            public uint VisualStyle { get; }
        }

        /// <summary>Takes the colour away from the line markers of <paramref name="span"/> in the view's buffer; returns them.</summary>
        public IEnumerable<HiddenTextMarker> HideTextMarkers(IWpfTextView view, SnapshotSpan span)
        {
            var hidden = new List<HiddenTextMarker>();
            var lines = DebuggerShared.Services.VisualStudioServices.VsEditorAdaptersFactoryService.GetBufferAdapter(view.TextBuffer) as IVsTextLines;
            IVsEnumLineMarkers markers;
            if (lines == null)
            {
                return hidden;
            }
            ITextSnapshotLine startLine = span.Start.GetContainingLine(), endLine = span.End.GetContainingLine();
            if (lines.EnumMarkers(startLine.LineNumber, span.Start - startLine.Start, endLine.LineNumber, span.End - endLine.Start, 0,
                    (uint)ENUMMARKERFLAGS.EM_ALLTYPES, out markers) != VSConstants.S_OK)
            {
                return hidden;
            }
            IVsTextLineMarker marker;
            while (markers.Next(out marker) == VSConstants.S_OK)
            {
                uint style;
                if (marker.GetVisualStyle(out style) == VSConstants.S_OK && (style & ColoredStyles) != 0)
                {
                    marker.SetVisualStyle(style & ~ColoredStyles);
                    hidden.Add(new HiddenTextMarker(marker, style));
                }
            }
            return hidden;
        }

        /// <summary>Gives the markers their colour back.</summary>
        public void ShowTextMarkers(IEnumerable<HiddenTextMarker> hiddenMarkers)
        {
            foreach (HiddenTextMarker hidden in hiddenMarkers)
            {
                hidden.Marker.SetVisualStyle(hidden.VisualStyle);
            }
        }

        public void HideCurrentLineHighlight(IWpfTextView view)
        {
            view.Options.SetOptionValue(DefaultWpfViewOptions.EnableHighlightCurrentLineId, false);
        }

        /// <summary>The view highlights its current line again as the user's settings say.</summary>
        public void RestoreCurrentLineHighlight(IWpfTextView view)
        {
            view.Options.ClearOptionValue(DefaultWpfViewOptions.EnableHighlightCurrentLineId);
        }
    }
}
