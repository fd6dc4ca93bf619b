using System.Collections.Generic;
using DebuggerShared.Hud;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using Microsoft.CodeAnalysis;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Model;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Parts;


namespace SolvaVex.DebuggerSharedPro.Hud
{
    /// <summary>
    /// Container for the visiulazation parts to be extracted and thier joint syntax nodes list to be executed
    /// </summary>
    public interface IVisualizationExtractor
    {
        /// <summary>
        /// Get the predict view models by visualization target.
        /// </summary>
        Dictionary<VisualizationTarget, PredictPartViewModel> GetPredictViewModels();

        /// <summary>
        /// Get the expression view models by visualization target.
        /// </summary>
        Dictionary<VisualizationTarget, ExpressionViewModel> GetExpressionViewModels();

        /// <summary>
        /// Gets the parameter view models.
        /// </summary>
        Dictionary<VisualizationTarget, ExpressionViewModel> GetParameterViewModels();

        /// <summary>
        /// Get list of list of nodes separated by each margin
        /// </summary>
        List<List<SyntaxNode>> GetParametersAcrossMargins();
        /// <summary>
        /// Gets the branch view models.
        /// </summary>
        Dictionary<VisualizationTarget, PredictIteratableExpressionViewModel> GetBranchViewModels();
    }
}
