/*
 * Collects view models for the HUD visualizations, keyed by the target each one belongs to, and
 * groups method parameters with their margin targets. For predict parts, branches, simplified
 * expressions and parameters, a controller supplies the targets and the matching adornment factory
 * builds one view model per target, all through GetVisualizations. GetParametersAcrossMargins
 * walks the parameters of the debugged context's syntax nodes instead. All collaborators are
 * injected into one shared MEF instance and are read only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Identifier.Parameter;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.Implementation.Precognition.PredictMargin.VariableAcrossMarginHighlighter;
using DebuggerShared.Hud.Implementation.Simplify.Interline;
using DebuggerShared.Roslyn;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Model;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Parts;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Parts.IfStatements;
using Microsoft.CodeAnalysis;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;

namespace SolvaVex.DebuggerSharedPro.Hud
{
    [Export(typeof(IVisualizationExtractor)), PartCreationPolicy(CreationPolicy.Shared)]
    internal class VisualizationExtractor : IVisualizationExtractor
    {

        /// <summary>
        /// Controllers and adornment factories come in pairs. Each controller's targets are turned
        /// into view models by its paired factory.
        /// </summary>
        private readonly PredictIfStatementsController _predictIfStatementsController;
        private readonly PredictIfStatementsAdornmentFactory _predictIfStatementsAdornmentFactory;
        private readonly PredictOrchestrator _predictOrchestrator;
        private readonly ParameterAcrossMarginController _parameterAcrossMarginController;
        private readonly ParameterHudController _parameterHudController;
        private readonly ParameterAdornmentFactory _parameterAdornmentFactory;
        private readonly SimplifyInterlineController _simplifyInterlineController;
        private readonly SimplifyAdornmentFactory _simplifyAdornmentFactory;
        private readonly PredictPartController _predictPartController;
        private readonly PredictPartAdornmentFactory _predictPartAdornmentFactory;



        [ImportingConstructor]
        public VisualizationExtractor( PredictPartController predictPartController,
                                       PredictPartAdornmentFactory predictPartAdornmentFactory,
                                       SimplifyInterlineController simplifyInterlineController,
                                       SimplifyAdornmentFactory simplifyAdornmentFactory,
                                       ParameterHudController parameterHudController,
                                       ParameterAdornmentFactory parameterAdornmentFactory,
                                       ParameterAcrossMarginController parameterAcrossMarginController,
                                       PredictOrchestrator predictOrchestrator,
                                       PredictIfStatementsController predictIfStatementsController,
                                       PredictIfStatementsAdornmentFactory predictIfStatementsAdornmentFactory
        )
        {
            // The constructor only assigns fields. A failure is logged without showing any UI,
            // which leaves the remaining fields null.
            try
            {
                _predictOrchestrator = predictOrchestrator;
                _parameterHudController = parameterHudController;
                _parameterAdornmentFactory = parameterAdornmentFactory;
                _predictPartController = predictPartController;
                _predictPartAdornmentFactory = predictPartAdornmentFactory;
                _predictIfStatementsController = predictIfStatementsController;
                _predictIfStatementsAdornmentFactory = predictIfStatementsAdornmentFactory;
                _simplifyInterlineController = simplifyInterlineController;
                _simplifyAdornmentFactory = simplifyAdornmentFactory;
                _parameterAcrossMarginController = parameterAcrossMarginController;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        /// <summary>
        /// Predict parts come from the predict-part controller and factory.
        /// </summary>
        public Dictionary<VisualizationTarget, PredictPartViewModel> GetPredictViewModels()
        {
            return GetVisualizations<PredictPartViewModel>(_predictPartController, _predictPartAdornmentFactory);
        }


        /// <summary>
        /// If-statement branches. Any exception is written to the console and the method returns
        /// null instead of a dictionary, so callers must handle null.
        /// </summary>
        public Dictionary<VisualizationTarget, PredictIteratableExpressionViewModel> GetBranchViewModels()
        {
            try
            {
                return GetVisualizations<PredictIteratableExpressionViewModel>(_predictIfStatementsController, _predictIfStatementsAdornmentFactory);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return null;
            }
        }

        /// <summary>
        /// Simplify and parameter results share the ExpressionViewModel type but come from
        /// different controller and factory pairs.
        /// </summary>
        public Dictionary<VisualizationTarget, ExpressionViewModel> GetExpressionViewModels()
        {
            return GetVisualizations<ExpressionViewModel>(_simplifyInterlineController, _simplifyAdornmentFactory);
        }

        public Dictionary<VisualizationTarget, ExpressionViewModel> GetParameterViewModels()
        {
            return GetVisualizations<ExpressionViewModel>(_parameterHudController, _parameterAdornmentFactory);
        }

        /// <summary>
        /// Builds one group per parameter that has margin targets. A group is whatever
        /// GetAllTargets returns for that parameter, and a parameter with no targets adds nothing.
        /// </summary>
        public List<List<SyntaxNode>> GetParametersAcrossMargins()
        {
            var result = new List<List<SyntaxNode>>();
            foreach (var node in _predictOrchestrator.GetDebuggedContextSyntaxNodes())
            {
                foreach (var parameter in node.GetParameterList().Parameters)
                {
                    // A parameter already contained in an earlier group is skipped, so it cannot
                    // start a second group. Each check scans every group built so far.
                    if (!result.Any(group => group.Contains(parameter)))
                    {
                        var targets = _parameterAcrossMarginController.GetAllTargets(parameter);
                        if (targets.Any())
                            result.Add(targets);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Keys are the controller's current Targets. Values are the factory's view models cast to
        /// TViewModel, and the cast throws if the factory returns another type. ToDictionary throws
        /// if Targets yields a duplicate key.
        /// </summary>
        private Dictionary<VisualizationTarget, TViewModel> GetVisualizations<TViewModel>(HudVisualizationControllerBase controller,
            global::DebuggerShared.Hud.Implementation.Identifier.AdornmentFactory factory)
            where TViewModel : ObservableObject
        {
            return controller.Targets.ToDictionary(t => t, t => (TViewModel)factory.CreateViewModel(t));
        }
    }
}
