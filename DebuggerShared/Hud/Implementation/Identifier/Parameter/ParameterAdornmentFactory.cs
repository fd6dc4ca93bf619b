using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using DebuggerShared.Hud.Implementation.Precognition.Commands;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using Expression = EnvDTE.Expression;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.DebuggerSharedPro.Commands.Menus;
using SolvaVex.StatementVisualization;

namespace DebuggerShared.Hud.Implementation.Identifier.Parameter
{
    /// <summary>The annotation of a parameter of the method the debugger is stopped in: the value of its argument in the current frame.</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ParameterAdornmentFactory : InterlineAnnotationAdornmentFactory
    {
        protected override bool CacheAdornmentViews => false;

        [Import] internal ISimplifyContextMenuFactory MenuFactory { get; set; }

        [Import] public EvaluateSideEffectOnceContextCommand EvaluateSideEffectOnce { get; set; }

        protected override FrameworkElement CreateView() => new ExpressionValueView(MenuFactory, EvaluateSideEffectOnce);

        public override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget)
        {
            var parameter = (ParameterSyntax)visualizationTarget.SyntaxNodeOrToken.AsNode();
            string name = parameter.Identifier.ValueText;
            Expression argument = VisualStudioServices.DteDebugger.CurrentStackFrame?.Arguments.Cast<Expression>().FirstOrDefault(a => a.Name == name);
            DebugValue value = argument != null && argument.IsValidValue ? new DebugValue(new DteExpressionDebugProperty(argument, name), false) : null;
            return new ExpressionViewModel(new ExpressionWithValue(parameter, value));
        }
    }
}
