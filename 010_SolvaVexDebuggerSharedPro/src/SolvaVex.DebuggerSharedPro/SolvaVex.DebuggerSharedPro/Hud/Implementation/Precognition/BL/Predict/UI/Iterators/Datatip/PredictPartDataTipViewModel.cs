using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Services;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.StatementVisualization.SpecialDataValues;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Predict.PredictDataTip
{
    /// <summary>
    /// The data tip of a Predict loop: one row per predicted iteration, with the values the loop's variables took in it
    /// ("i = 2, sum = 3"); selecting a row shows that iteration in the code.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PredictPartDataTipViewModel : ObservableObject
    {
        private readonly PredictOrchestrator _predictOrchestrator;
        private PredictLoopState _part;
        private WatchTree.Model.WatchTree _watchTreeViewModel;

        [ImportingConstructor]
        public PredictPartDataTipViewModel(PredictOrchestrator predictOrchestrator)
        {
            _predictOrchestrator = predictOrchestrator;
            NodeSelectedCommand = new RelayCommand(OnNodeSelected);
        }

        public ICommand NodeSelectedCommand { get; }

        public WatchTree.Model.WatchTree WatchTreeViewModel
        {
            get => _watchTreeViewModel;
            private set => Set(ref _watchTreeViewModel, value);
        }

        /// <summary>Fills the rows from the loop's predicted iterations (predicting first, where Predict has not run).</summary>
        public async Task InitializeScrubbing(PredictLoopState part)
        {
            _part = part;
            await _predictOrchestrator.UpdatePrediction(false);
            var tree = WatchTreeViewModel ?? ViewModelLocator.ResolveViewModel<WatchTree.Model.WatchTree>();
            tree.SetVariablesBeingPresented(GetIterationRows(part).ToArray());
            WatchTreeViewModel = tree;
        }

        private IEnumerable<IDataValue> GetIterationRows(PredictLoopState part)
        {
            // The loop's variables: its locals (declared with a value) and the names assigned in it, as Predict records them.
            var variables = part.Node.DescendantNodes()
                .Select(node => (node, name: (node as VariableDeclaratorSyntax)?.Identifier.ValueText ?? (node as IdentifierNameSyntax)?.Identifier.ValueText))
                .Where(v => v.name != null)
                .Select(v => (id: _predictOrchestrator.GetNodeId(v.node), v.name))
                .Where(v => v.id >= 0)
                .ToList();
            for (int i = 0; i < part.Iterations.Count; i++)
            {
                var values = part.Iterations[i].Values;
                string text = string.Join(", ", variables.Where(v => values.ContainsKey(v.id))
                    .Select(v => v.name + " = " + (values[v.id].LastOrDefault() ?? "null")));
                yield return new PrimitiveDataValue(text, "[" + (i + 1) + "]");
            }
        }

        private void OnNodeSelected(object node)
        {
            int index = WatchTreeViewModel?.Root?.Children.IndexOf(node as ExpressionTreeNode) ?? -1;
            if (_part == null || index < 0)
            {
                return;
            }
            _predictOrchestrator.UpdateSelectedPart(_part);
            _predictOrchestrator.UpdateCurrentIterationForSelectedPart(index + 1);
        }
    }
}
