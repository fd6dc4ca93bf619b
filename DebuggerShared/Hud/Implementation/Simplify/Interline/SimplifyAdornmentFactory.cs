using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Hud.Implementation.Simplify.Interline
{
    /// <summary>The annotation of a value of the statement the debugger is stopped at: the value's expression view model.</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SimplifyAdornmentFactory : InterlineAnnotationAdornmentFactory
    {
        private readonly CompleteExpressionViewModelRepository _repository;

        [ImportingConstructor]
        public SimplifyAdornmentFactory(CompleteExpressionViewModelRepository repository)
        {
            _repository = repository;
        }

        protected override FrameworkElement CreateView() => new ExpressionValueView();

        public override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget)
        {
            SyntaxNode node = visualizationTarget.SyntaxNodeOrToken.AsNode();
            return node == null ? null : _repository.GetCorrespondingViewModel(node, true)?.GetExpressionViewModelFor(node);
        }
    }
}
