/*
 * Computes data tip information for a syntax token. It uses the semantic model, the syntax tree
 * and a repository of expression view models.
 */
using DebuggerShared.Hud.Implementation.Simplify;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.DataTip_replacement;

namespace SolvaVex.DebuggerSharedPro.Visualizer.DataTip_replacement
{
    interface IDataTipInfoObtainer
    {
        DataTipInfo GetDataTipPosition(SemanticModel semanticModel, SyntaxTree syntaxTree, SyntaxToken token, CompleteExpressionViewModelRepository repository);
    }
}
