/*
 * Handles mouse moves over code tokens and decides whether to show the custom data tip for the
 * token under the cursor. Each move passes a chain of early exits: a prediction covering the
 * token, the data-tip setting being off, the provider's suppression flag, a held Shift key,
 * missing parse data, a hovered simplify annotation, a tip already shown over the same span, or no
 * code view under the mouse. Only after all of these does it ask the provider to show a tip built
 * from the token's syntax tree and semantic model.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.DataTip_replacement;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Text.Editor;
using SolvaVex.DebuggerShared.UI.Tooltips;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.UI.Utils;
using SolvaVex.Infrastructure.ExceptionHandling;
using SolvaVex.Infrastructure.ThreadHelpers;
using DebuggerShared.Hud.MouseHoverService;
using DebuggerShared.Hud.Implementation.Simplify;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.DebuggerSharedPro.Visualizer.DataTipreplacement
{
    [Export(typeof(IMouseHoverOverCodeHandler))]
    public class HistoricalDataTipMouseHoverHandler : IMouseHoverOverCodeHandler
    {
        readonly PredictOrchestrator _predictOrchestrator;
        private readonly IRoslynServices _roslynServices;
        readonly DebugController _debugController;
        private IDataTipProvider _dataTipProvider;
        readonly CompleteExpressionViewModelRepository _repository;

        [ImportingConstructor]
        public HistoricalDataTipMouseHoverHandler(DebugController debugController, DataTipProviderFactory dataTipProviderFactory, IRoslynServices roslynServices, CompleteExpressionViewModelRepository repository, PredictOrchestrator predictOrchestrator)
        {
            // Failures are logged without showing UI and swallowed. Fields not yet assigned stay
            // null.
            try
            {
                _predictOrchestrator = predictOrchestrator;
                _repository = repository;
                _roslynServices = roslynServices;
                _debugController = debugController;
                _dataTipProvider = dataTipProviderFactory.GetDataTipProvider();
            }
            catch (System.Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public void OnMouseMove(MousePosData mouseMove, int position, SyntaxToken token, IWpfTextView view)
        {
            // Tokens whose span lies inside a prediction get no data tip.
            if (_predictOrchestrator.IsSpanWithinPrediction(token.Span, view))
                return;
            // Read from the live defaults on every move, so a saved options change takes effect at
            // once.
            if (!BugAidSettings.Default.IsBugAidDataTipEnabled)
                return;
            FindNodeAndShowDataTip(token, position);
        }

        public void FindNodeAndShowDataTip(SyntaxToken token, int position)
        {
            // Holding either Shift key suppresses the tip.
            if (_dataTipProvider.AvoidShowingDataTip || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                return;
            // Parse data is only used as a gate here. Null means no tip.
            var parseData = _debugController.GetUpdatedParseData();
            if (parseData == null)
                return;
            if (IsOverSimplifyAnnotation())
                return;
            // Skips a token whose span already has a tip showing. A null window counts as not
            // showing.
            if (_dataTipProvider.Window?.IsShowingDataTipOver(token.Span) ?? false)
                return;

            // Uses the view directly under the cursor, not the view passed to OnMouseMove.
            var mouseOverView = IVsTextManagerExtensions.GetCodeViewDirectlyUnderMouseCursor();
            if (null == mouseOverView)
                return;

            var tree = token.SyntaxTree;
            var semanticModel = _roslynServices.GetSemanticModel(tree);
            _dataTipProvider.ShowDataTip(tree, token, semanticModel, mouseOverView, _repository);
        }


        /// <summary>
        /// Walks up from the element directly under the mouse to the nearest Label and checks its
        /// name.
        /// </summary>
        private bool IsOverSimplifyAnnotation()
        {
            var label = VisualTreeHelpers.TryFindParent<System.Windows.Controls.Label>(Mouse.DirectlyOver);
            return null != label && label.Name == "SimplifyAnnotation";
        }
    }
}
