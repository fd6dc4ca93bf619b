using System.ComponentModel.Composition;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.Factory;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.DataTip_replacement;
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.DebuggerSharedPro.Visualizer.DataTip_replacement
{
    /// <summary>
    /// The data tip outside Predict's prediction: the code under the mouse (as Predict's data tip takes it: a member
    /// with what it is a member of, a call, an assignment's target …) evaluated by the debugger in the current frame,
    /// without side effects.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class StandardDataTipInfoObtainer : IDataTipInfoObtainer
    {
        private readonly PredictDataTipInfoObtainer _codeUnderMouseFinder;

        [ImportingConstructor]
        public StandardDataTipInfoObtainer(PredictDataTipInfoObtainer codeUnderMouseFinder)
        {
            _codeUnderMouseFinder = codeUnderMouseFinder;
        }

        public DataTipInfo GetDataTipPosition(SemanticModel semanticModel, SyntaxTree syntaxTree, SyntaxToken token,
            CompleteExpressionViewModelRepository repository)
        {
            var codeUnderMouse = _codeUnderMouseFinder.GetSpanAndEvaluation(semanticModel, syntaxTree, token, repository);
            if (codeUnderMouse.text == null)
            {
                return null;
            }
            IDataValue value = VisualStudioServices.DteDebugger.EvaluateWithoutSideEffects(codeUnderMouse.text,
                VsSDKExpressionEvaluator.EvaluationTimeoutMilliseconds);
            return value == null ? null : new DataTipInfo(SolvaVexContext.DataTip, syntaxTree, codeUnderMouse.span, value, false, codeUnderMouse.text);
        }
    }
}
