using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Hud.Implementation.Precognition.Commands;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;
using Microsoft.CodeAnalysis;
using SolvaVex.DebuggerSharedPro.Commands.Menus;

namespace DebuggerShared.Hud.Implementation.Simplify.Interline
{
    /// <summary>The annotation of a value of the statement the debugger is stopped at: the value's expression view model.</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SimplifyAdornmentFactory : InterlineAnnotationAdornmentFactory
    {
        private readonly CompleteExpressionViewModelRepository _repository;

        [Import] internal ISimplifyContextMenuFactory MenuFactory { get; set; }

        [Import] public EvaluateSideEffectOnceContextCommand EvaluateSideEffectOnce { get; set; }

        [ImportingConstructor]
        public SimplifyAdornmentFactory(CompleteExpressionViewModelRepository repository)
        {
            _repository = repository;
        }

        protected override FrameworkElement CreateView() => new ExpressionValueView(MenuFactory, EvaluateSideEffectOnce);

        public override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget)
        {
            SyntaxNode node = visualizationTarget.SyntaxNodeOrToken.AsNode();
            return node == null ? null : _repository.GetCorrespondingViewModel(node, true)?.GetExpressionViewModelFor(node);
        }
    }
}
