/*
 * Computes and corrects the screen placement of the data-tip window for one part of a fluent LINQ
 * query shown in a Visual Studio WPF text view. Both public entry points first look up the
 * selected FluentPart whose visualization node is the given syntax node, then the text view of the
 * open document holding that node's file, and return false if either is missing.
 * TryCalculateDataTipPositionForNode measures the bottom-right screen corner of the code from the
 * node to the end of the query, then places the window either below the query or to its right.
 * TryFixWindowPossitionIfNeeded later checks an already placed window against the query's text
 * lines. When the window can cover them, it tries moving it below, then to the right, then above
 * the code.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.Hud.PartDataTip;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionDataTip
{
    /// <summary>
    /// Exported to MEF as an IDataTipPositionCalculator; NonShared gives each import its own
    /// instance, each holding the IFluentPartState it was built with.
    /// </summary>
    [Export(typeof(IDataTipPositionCalculator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DataTipPositionCalculatorAccordingShortestDistance : IDataTipPositionCalculator
    {
        /// <summary>
        /// Source of SelectedInvocationParts, which GetPartBySyntaxNode searches to tie a syntax
        /// node to its FluentPart.
        /// </summary>
        private readonly IFluentPartState _fluentPartState;

        [ImportingConstructor]
        public DataTipPositionCalculatorAccordingShortestDistance(IFluentPartState fluentPartState)
        {
            try
            {
                _fluentPartState = fluentPartState;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public float Order => 10.0f;

        /// <summary>
        /// The result is in screen pixels from PointToScreen; false comes only when the node has no
        /// selected part or its file has no open text view, and otherwise one of two placements is
        /// returned.
        /// </summary>
        public bool TryCalculateDataTipPositionForNode(SyntaxNode syntaxNode, Point lineLeftPositionInWindowCoordinates, out Point windowTopLeftInWindowCoordinates)
        {
            windowTopLeftInWindowCoordinates = new Point();
            var partBySyntaxNode = GetPartBySyntaxNode(syntaxNode);
            if (partBySyntaxNode == null)
            {
                return false;
            }
            var wpfTextView = GetWpfTextView(syntaxNode);
            if (wpfTextView == null)
            {
                return false;
            }
            // Covers the text from the end of the node to the end of the whole query, so only
            // lines from the node onward are measured.
            var snapshotOffsetToSpan = new SnapshotSpan(wpfTextView.TextSnapshot, 
                new Span(syntaxNode.Span.End, partBySyntaxNode.OriginalLinqQuery.Span.End - syntaxNode.Span.End));
            // Starting from the line-left point means the measured corner is never left of or
            // above it, even when no view line intersects the span.
            var furthestRight = lineLeftPositionInWindowCoordinates.X;
            var lowest = lineLeftPositionInWindowCoordinates.Y;
            foreach (var textViewLine in wpfTextView.TextViewLines.GetTextViewLinesIntersectingSpan(snapshotOffsetToSpan))
            {
                // Line geometry is in the view's own space; subtracting the viewport origin makes
                // it relative to the visual element before PointToScreen.
                var textLineRight = textViewLine.Right - wpfTextView.ViewportLeft;
                var textLineBottom = textViewLine.Bottom - wpfTextView.ViewportTop;
                var positionInWpfCoordinates = new Point(textLineRight, textLineBottom);
                var positionInPhysicalCoordinates = wpfTextView.VisualElement.PointToScreen(positionInWpfCoordinates);
                furthestRight = Math.Max(positionInPhysicalCoordinates.X, furthestRight);
                lowest = Math.Max(positionInPhysicalCoordinates.Y, lowest);
            }
            var buttomRightPosition = new Point(furthestRight, lowest);
            // These are the extents of the code past the line start; e.g. line-left (100,500) and
            // corner (600,540) give 500 to the right and 40 down.
            var showWindowFromTheRightOfFluentLinqCode = buttomRightPosition.X - lineLeftPositionInWindowCoordinates.X;
            var showWindowFromTheBottomOfFluentLinqCode = Math.Abs(buttomRightPosition.Y - lineLeftPositionInWindowCoordinates.Y);
            // ZoomLevel is a percentage, so 150 becomes 1.5, which scales the fixed pixel gaps
            // below.
            var factorByZoomLevel = wpfTextView.ZoomLevel / 100;
            // Screen position of the viewport's bottom-right corner; the code's corner must lie
            // above it for the below placement.
            var buttomRightPos = wpfTextView.VisualElement.PointToScreen(new Point(wpfTextView.ViewportWidth, wpfTextView.ViewportHeight));
            // Below is chosen only when at least 300 pixels remain under the code, the code ends
            // inside the viewport, and the code reaches more than 200 pixels further right than
            // down; with the numbers above, 40 + 200 < 500 holds.
            if (CanBeBellowLinqExpression(wpfTextView, buttomRightPosition) && buttomRightPosition.Y < buttomRightPos.Y &&
                ShowWindowUnderEntireQuery(showWindowFromTheBottomOfFluentLinqCode, showWindowFromTheRightOfFluentLinqCode))
            {
                windowTopLeftInWindowCoordinates =
                    GetPositionUnderEntireQuery(lineLeftPositionInWindowCoordinates, buttomRightPosition, factorByZoomLevel);
                return true;
            }
            else
            {
                // Otherwise the window goes 30 zoom-scaled pixels right of the furthest code edge
                // and is raised by half the first measured line's height; at zoom 100 with corner
                // X 600, left is 630.
                var distanceToTheRightOfLinqExpression = 30 * factorByZoomLevel;
                var left = buttomRightPosition.X + distanceToTheRightOfLinqExpression;
                var heightOfTheLinqStatementLineAtWindowCoord = wpfTextView.TextViewLines.GetTextViewLinesIntersectingSpan(snapshotOffsetToSpan).FirstOrDefault().Height / 2;
                windowTopLeftInWindowCoordinates = new Point(left, lineLeftPositionInWindowCoordinates.Y - heightOfTheLinqStatementLineAtWindowCoord);
                return true;
            }
        }

        private FluentPart GetPartBySyntaxNode(SyntaxNode syntaxNode)
        {
            // Matches by reference equality of the node and takes the first selected part; null
            // when none matches.
            return _fluentPartState.SelectedInvocationParts.FirstOrDefault(p => p.InvocationNameAndParametersVisualizationTarget.SyntaxNodeOrToken.AsNode() == syntaxNode);
        }

        private IWpfTextView GetWpfTextView(SyntaxNode syntaxNode)
        {
            // The view is found through the file path of the node's syntax tree, so a tree without
            // an open document yields null.
            var textView = syntaxNode.SyntaxTree.FilePath.FromOpenDocumentByFullFilePath();
            if (textView == null)
            {
                return null;
            }
            return VisualStudioServices.VsEditorAdaptersFactoryService.GetWpfTextView(textView);
        }

        /// <summary>
        /// True when the right extent beats the downward extent by more than 200; 40 down and 250
        /// right gives 240 &lt; 250, true, while 150 down and 300 right is false.
        /// </summary>
        private static bool ShowWindowUnderEntireQuery(double fromLeftLineToButtom, double fromLeftLineToRight)
        {
            const int TwoHundred = 200;
            return fromLeftLineToButtom + TwoHundred < fromLeftLineToRight;
        }

        private static Point GetPositionUnderEntireQuery(Point lineLeftPositionInWindowCoordinates, Point buttomRightPosition, double factorByZoomLevel)
        {
            // Keeps the line-left X and sits 20 zoom-scaled pixels under the lowest code line.
            var distanceToBottomFromRight = 20 * factorByZoomLevel;
            return new Point(lineLeftPositionInWindowCoordinates.X, buttomRightPosition.Y + distanceToBottomFromRight);
        }

        private bool CanBeBellowLinqExpression(IWpfTextView wpfTextView, Point buttomRightPositionInPhysicalCoordinatesOfLinqQuery)
        {
            // Viewport bottom-right on screen; ViewportRight minus ViewportLeft and the matching
            // vertical pair give the viewport's width and height.
            var buttomRightPosition = wpfTextView.VisualElement.PointToScreen(new Point(
                wpfTextView.ViewportRight - wpfTextView.ViewportLeft,
                wpfTextView.ViewportBottom - wpfTextView.ViewportTop));
            // At least 300 screen pixels must lie between the code's bottom and the viewport's
            // bottom; with viewport bottom 900 and code bottom 650 the gap is 250, so false.
            if (buttomRightPosition.Y - buttomRightPositionInPhysicalCoordinatesOfLinqQuery.Y < 300)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the window's WPF Left and Top, converts them to physical pixels to compare with
        /// text lines, and converts back when moving; changes only Top or Left and returns true on
        /// the first move that fits.
        /// </summary>
        public bool TryFixWindowPossitionIfNeeded(SyntaxNode syntaxNode, PartDataTipWindow windowToShow)
        {
            var partBySyntaxNode = GetPartBySyntaxNode(syntaxNode);
            if (partBySyntaxNode == null)
            {
                return false;
            }
            var wpfTextView = GetWpfTextView(syntaxNode);
            if (wpfTextView == null)
            {
                return false;
            }
            // Zoom-scaled gap between code and window, 30 pixels at zoom 100.
            var factorByZoomLevel = wpfTextView.ZoomLevel / 100;
            var offsetFromVisualFluentPart = 30 * factorByZoomLevel;
            // Here the span is the whole query from start to end, not just the part after the
            // node.
            var fluentExpressionSnapshotOffsetToSpan = new SnapshotSpan(wpfTextView.TextSnapshot, 
                new Span(
                    partBySyntaxNode.OriginalLinqQuery.Span.Start,
                    partBySyntaxNode.OriginalLinqQuery.Span.End - partBySyntaxNode.OriginalLinqQuery.Span.Start));
            // When no line of the query is visible there is nothing to avoid, so the window stays
            // where it is.
            var anyTextViewLine = wpfTextView.TextViewLines.GetTextViewLinesIntersectingSpan(fluentExpressionSnapshotOffsetToSpan).Any();
            if (!anyTextViewLine)
            {
                return false;
            }
            var windowTopLeftPositionInPhysicalCoordinates = new Point(windowToShow.Left, windowToShow.Top).ConvertFromWpfToPhysicalCoordinate();
            Point codeRightButtomPosition;
            if (!GetCodeRightButtomPosition(partBySyntaxNode, wpfTextView, windowTopLeftPositionInPhysicalCoordinates, out codeRightButtomPosition))
            {
                return false;
            }
            // Acts only when the window's top-left lies above and left of the code's measured
            // corner, so the window can overlap the code.
            if (windowTopLeftPositionInPhysicalCoordinates.Y < codeRightButtomPosition.Y &&
                windowTopLeftPositionInPhysicalCoordinates.X < codeRightButtomPosition.X)
            {
                var windowRightBottomInWpfCoordinates = new Point(windowToShow.Left + windowToShow.Width, windowToShow.Top + windowToShow.Height);
                var windowBottomRightPositionInPhysicalCoordinates = windowRightBottomInWpfCoordinates.ConvertFromWpfToPhysicalCoordinate();
                var windowRectInPhysicalCoordinates = new System.Windows.Size(
                    windowBottomRightPositionInPhysicalCoordinates.X - windowTopLeftPositionInPhysicalCoordinates.X,
                    windowBottomRightPositionInPhysicalCoordinates.Y - windowTopLeftPositionInPhysicalCoordinates.Y);
                // The monitor containing the code corner supplies the bounds for each placement
                // test.
                var closestScreen = Screen.FromPoint(new System.Drawing.Point((int)codeRightButtomPosition.X, (int)codeRightButtomPosition.Y));
                // Below fits when the window height is less than the screen height minus the code
                // bottom minus the gap; only Top changes, so X stays.
                if (windowRectInPhysicalCoordinates.Height < closestScreen.Bounds.Height - codeRightButtomPosition.Y - offsetFromVisualFluentPart)
                {
                    var moveWindowPointWpfCoordinates = new Point(codeRightButtomPosition.X, codeRightButtomPosition.Y + offsetFromVisualFluentPart).ConvertFromPhysicalToWpfCoordinate();
                    windowToShow.Top = moveWindowPointWpfCoordinates.Y;
                    return true;
                }
                // Then tries the right side and then above; if neither fits, the window keeps its
                // place and false is returned.
                if (TryMoveWindowToTheLeftOfTheCode(partBySyntaxNode, wpfTextView, windowToShow, windowRectInPhysicalCoordinates, offsetFromVisualFluentPart, codeRightButtomPosition))
                {
                    return true;
                }
                if (TryMoveWindowAboveTheCode(partBySyntaxNode, wpfTextView, windowToShow, windowRectInPhysicalCoordinates, offsetFromVisualFluentPart))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Measures only lines whose bottom is at or below the window top, so code above the window
        /// is ignored; returns false only when no query line is visible.
        /// </summary>
        public bool GetCodeRightButtomPosition(FluentPart partBySyntaxNode, IWpfTextView wpfTextView, Point windowTopLeftPositionInPhysicalCoordinates,
            out Point codeRightButtomPosition)
        {
            codeRightButtomPosition = new Point();
            var fluentExpressionSnapshotOffsetToSpan = new SnapshotSpan(wpfTextView.TextSnapshot,
                new Span(
                    partBySyntaxNode.OriginalLinqQuery.Span.Start,
                    partBySyntaxNode.OriginalLinqQuery.Span.End - partBySyntaxNode.OriginalLinqQuery.Span.Start));
            var textViewLines = wpfTextView.TextViewLines.GetTextViewLinesIntersectingSpan(fluentExpressionSnapshotOffsetToSpan);
            var anyTextViewLine = textViewLines.Any();
            if (!anyTextViewLine)
            {
                return false;
            }
            var furthestRight = 0.0;
            var furthestBottom = 0.0;
            // Seeding from the first qualifying line instead of the 0.0 start keeps negative
            // coordinates, as on monitors left of or above the primary one; if no line qualifies,
            // the corner stays (0,0).
            var isFirstLoop = true;
            foreach (var textViewLine in textViewLines)
            {
                var textLineRight = textViewLine.Right - wpfTextView.ViewportLeft;
                var textLineBottom = textViewLine.Bottom - wpfTextView.ViewportTop;
                var positionInWpfCoordinates = new Point(textLineRight, textLineBottom);
                var positionInPhysicalCoordinates = wpfTextView.VisualElement.PointToScreen(positionInWpfCoordinates);
                if (windowTopLeftPositionInPhysicalCoordinates.Y <= positionInPhysicalCoordinates.Y)
                {
                    if (isFirstLoop)
                    {
                        furthestRight = positionInPhysicalCoordinates.X;
                        furthestBottom = positionInPhysicalCoordinates.Y;
                        isFirstLoop = false;
                    }
                    else
                    {
                        furthestRight = Math.Max(positionInPhysicalCoordinates.X, furthestRight);
                        furthestBottom = Math.Max(positionInPhysicalCoordinates.Y, furthestBottom);
                    }
                    
                }
            }
            codeRightButtomPosition = new Point(furthestRight, furthestBottom);
            return true;
        }

        /// <summary>
        /// Sets the window's Left to the gap's width past the code's right edge, placing the window
        /// to the right of the code when its width fits before the screen width.
        /// </summary>
        private bool TryMoveWindowToTheLeftOfTheCode(FluentPart partBySyntaxNode,IWpfTextView wpfTextView, PartDataTipWindow windowToShow,
            System.Windows.Size windowRectInPhysicalCoordinates, double offsetFromVisualFluentPart, Point codeRightButtomPosition)
        {
            var closestScreen = Screen.FromPoint(new System.Drawing.Point((int)codeRightButtomPosition.X, (int)codeRightButtomPosition.Y));
            // E.g. screen width 1920, corner X 1200 and gap 30 let a window narrower than 690 fit.
            if (windowRectInPhysicalCoordinates.Width < closestScreen.Bounds.Width - codeRightButtomPosition.X - offsetFromVisualFluentPart)
            {
                var moveWindowPointWpfCoordinates = new Point(codeRightButtomPosition.X + offsetFromVisualFluentPart, 
                    codeRightButtomPosition.Y).ConvertFromPhysicalToWpfCoordinate();
                windowToShow.Left = moveWindowPointWpfCoordinates.X;
                return true;
            }
            return false;
        }

        private bool TryMoveWindowAboveTheCode(FluentPart partBySyntaxNode, IWpfTextView wpfTextView, PartDataTipWindow windowToShow,
            System.Windows.Size windowRectInPhysicalCoordinates, double offsetFromVisualFluentPart)
        {
            var fluentExpressionSnapshotOffsetToSpan = new SnapshotSpan(wpfTextView.TextSnapshot,
                new Span(
                    partBySyntaxNode.OriginalLinqQuery.Span.Start,
                    partBySyntaxNode.OriginalLinqQuery.Span.End - partBySyntaxNode.OriginalLinqQuery.Span.Start));
            // Uses the top of the first visible query line; the caller has already checked that
            // this same span has at least one line, so First finds one.
            var firstTextLineYWindow = wpfTextView.TextViewLines.GetTextViewLinesIntersectingSpan(fluentExpressionSnapshotOffsetToSpan).First();
            var textLineRight = firstTextLineYWindow.Right - wpfTextView.ViewportLeft;
            var textLineBottom = firstTextLineYWindow.Top - wpfTextView.ViewportTop;
            var positionInWpfCoordinates = new Point(textLineRight, textLineBottom);
            var positionInPhysicalCoordinates = wpfTextView.VisualElement.PointToScreen(positionInWpfCoordinates);
            // Fits when the window height is less than the line top's screen Y minus the gap; with
            // line top 800, height 300 and gap 30, the new physical top is 470 before conversion.
            if (windowRectInPhysicalCoordinates.Height < positionInPhysicalCoordinates.Y - offsetFromVisualFluentPart)
            {
                var moveWindowPointWpfCoordinates = new Point(positionInPhysicalCoordinates.X, 
                    positionInPhysicalCoordinates.Y - windowRectInPhysicalCoordinates.Height - offsetFromVisualFluentPart).ConvertFromPhysicalToWpfCoordinate();
                windowToShow.Top = moveWindowPointWpfCoordinates.Y;
                return true;
            }
            return false;
        }
    }
}
