/*
 * Opens prediction data tips beside parts of a code prediction shown in the editor, and closes
 * them. Each entry method prepares its view model's scrubbing, then ShowWindow places the window
 * from the syntax node's position in the enclosing text view and a distance-based aura, and hands
 * both to PartDataTipService. The static OpenedOn records the syntax node a tip was opened on for
 * the loop and predict-part paths, and the loop path clears it from its close callback.
 * DataTipCloser closes the visualizer's tip and this service's tip together.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Package;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using SolvaVex.Infrastructure.Common.UI.Utils;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Model;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using SolvaVex.DebuggerSharedPro.Visualizer.Predict.PredictDataTip;
// A Predict part is a loop of the prediction (as PredictPartViewModel has it).
using PredictPartState = DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod.PredictLoopState;

namespace SolvaVex.DebuggerSharedPro.Hud.PartDataTip
{
    internal static class DataTipCloser
    {
        /// <summary>
        /// Closes both kinds of data tip, so a caller need not know which one is showing.
        /// </summary>
        public static void CloseAllDataTip()
        {
            VisualizerShared.GetDataTipProvider().CloseDataTipIfOpen();
            PartDataTipService.CloseDataTipIfOpen();
        }
    }


    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class DataTipProvider
    {
        private readonly IThemingManager _themingManager;

        /// <summary>
        /// Static, so every reader sees one value regardless of instance.
        /// </summary>
        internal static SyntaxNode OpenedOn { get; private set; }

        [ImportingConstructor]
        public DataTipProvider(IThemingManager themingManager)
        {
            // Failures are logged without showing the error UI, so composition of the shared
            // instance is not interrupted.
            try
            {
                _themingManager = themingManager;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        internal async Task<bool> ShowWindowOnIteratablePredictPart(PredictIteratableExpressionViewModel viewModel, FrameworkElement partVisualElement, Func<Key, bool> handleKeyPressed, Func<bool> closeDataTip, Action onDataTipClosed)
        {
            // A null view model means there is nothing to show, and false tells the caller that no
            // window opened.
            if (viewModel == null) return false;
            await viewModel.InitializeScrubbing();
            // Set once scrubbing is ready; the wrapped close callback below resets it to null
            // after the caller's own callback runs.
            OpenedOn = viewModel.ExpressionWithValue.Expression;
            return ShowWindow<PredictPartDataTipWindow>(viewModel, partVisualElement, viewModel.ExpressionWithValue.Expression, handleKeyPressed, closeDataTip, () =>
                    {
                        onDataTipClosed();
                        OpenedOn = null;
                    }
                );
        }

        internal async Task<bool> ShowWindowOnIfStatement(PredictIteratableExpressionViewModel viewModel, FrameworkElement partVisualElement, Func<Key, bool> handleKeyPressed, Func<bool> closeDataTip, Action onDataTipClosed)
        {
            if (viewModel == null) return false;
            // The window is shown only if scrubbing initialization reports success, and this path
            // leaves OpenedOn unchanged.
            return await viewModel.InitializeScrubbing()
                && ShowWindow<PredictPartDataTipWindow>(viewModel, partVisualElement, viewModel.ExpressionBeingVisualized, handleKeyPressed, closeDataTip, onDataTipClosed);
        }

        internal async Task<bool> ShowWindowOnPredictPart(PredictPartState predictPart, FrameworkElement visualFluentPaElement, Func<Key, bool> handleKeyPressed,
            Func<bool> closeDataTip, Action onDataTipClosed)
        {
            if (predictPart == null) return false;
            OpenedOn = predictPart.Node;
            // A view model is fetched from the component model on each call and prepared for this
            // part before the window is shown.
            var viewModel = VisualStudioServices.ComponentModel.GetService<PredictPartDataTipViewModel>();
            await viewModel.InitializeScrubbing(predictPart);
            return ShowWindow<PredictPartDataTipWindow>(viewModel, visualFluentPaElement, predictPart.Node, handleKeyPressed, closeDataTip, onDataTipClosed);
        }

        private bool ShowWindow<T>(ObservableObject viewModel, FrameworkElement partVisualElement, SyntaxNode node, 
            Func<Key, bool> handleKeyPressed, Func<bool> closeDataTip, Action onClose) where T : PartDataTipWindow, new()
        {
            // Position is computed first because the aura is measured from it.
            var position = CalculateDatatipPosition(node, partVisualElement);
            var aura = CalculateAura(position, partVisualElement);
            return PartDataTipService.TryShowDataTip<T>(viewModel, aura, position, closeDataTip, handleKeyPressed, onClose, _themingManager);
        }

        private Point CalculateDatatipPosition(SyntaxNode node, FrameworkElement partVisualElement)
        {
            var wpfTextView = GetWpfTextView(node, partVisualElement);
            // Without an enclosing text view, the tip falls back to the default point (0,0).
            if (wpfTextView == null) return default;

            // The node's span goes through DeNormalizedSpan before it is laid on the current
            // snapshot, and the marker geometry is then taken over that span.
            var span = new SnapshotSpan(wpfTextView.TextBuffer.CurrentSnapshot, wpfTextView.TextBuffer.DeNormalizedSpan(new Span(node.Span.Start, 
                node.Span.Length)));
                  
            var geometry = wpfTextView.TextViewLines.GetMarkerGeometry(span);
            if (geometry == null) return default;

            var partVisualElementPosition = partVisualElement.PointToScreen(new Point(0, 0));
            var bottomRight = geometry.Bounds.BottomRight;
            var screenPosition = new Point(bottomRight.X, bottomRight.Y);
            var translated = wpfTextView.VisualElement.PointToScreen(screenPosition);
            var lineText = wpfTextView.TextViewLines.GetTextViewLinesIntersectingSpan(span).FirstOrDefault();
            // X is the screen X of the node's bottom-right corner, and Y sits above the part
            // element: a top at screen Y 500 with height 20 gives 500 + 4 - 20 = 484.
            return new Point(translated.X, partVisualElementPosition.Y + 4 - partVisualElement.RenderSize.Height);
        }


        private IWpfTextView GetWpfTextView(SyntaxNode node, FrameworkElement partVisualElement)
        {
            // Searches upward from the part element and yields null when no text view encloses it.
            return partVisualElement.TryFindParent<IWpfTextView>();
        }

        private int CalculateAura(Point dataTipPosition, FrameworkElement visualElement)
        {
            var visualElementPosition = visualElement.PointToScreen(new Point(0, 0));
            var visualElementPosition1 = new Vector(dataTipPosition.X, dataTipPosition.Y);
            var visualElementPosition2 = new Vector(visualElementPosition.X, visualElementPosition.Y);
            var vector = visualElementPosition2 - visualElementPosition1;
            int auraMarginLength = 10;
            // The aura is the distance from the tip position to the element's top-left screen
            // corner, plus the element's width and a 10-pixel margin: a tip at (300,484), an
            // element at (280,500) and a width of 100 give about 25.6 + 100 + 10, which truncates
            // to 135.
            var aura = (int) (vector.Length + visualElement.ActualWidth + auraMarginLength);
            return aura;
        }
    }
}
