using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Visualizer;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud.Implementation.Precognition.PredictMargin.VariableAcrossMarginHighlighter
{
    /// <summary>Follows a parameter across the method the debugger is stopped in: its declaration and every use of it.</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ParameterAcrossMarginController
    {
        private readonly DebugController _debugController;

        [ImportingConstructor]
        public ParameterAcrossMarginController(DebugController debugController)
        {
            _debugController = debugController;
        }

        /// <summary>The parameter and the names that refer to it in its method (empty where the code is not parsed).</summary>
        public List<SyntaxNode> GetAllTargets(ParameterSyntax parameter)
        {
            DebuggerBreakParseData parseData = _debugController.GetUpdatedParseData();
            if (parseData == null || parameter.SyntaxTree != parseData.SyntaxTree)
            {
                return new List<SyntaxNode>();
            }
            IParameterSymbol symbol = (IParameterSymbol)parseData.SemanticModel.GetDeclaredSymbol(parameter);
            SyntaxNode method = parameter.Parent?.Parent;
            var targets = new List<SyntaxNode> { parameter };
            if (symbol != null && method != null)
            {
                targets.AddRange(method.DescendantNodes().OfType<IdentifierNameSyntax>()
                    .Where(name => name.Identifier.ValueText == symbol.Name && Equals(parseData.SemanticModel.GetSymbolInfo(name).Symbol, symbol)));
            }
            return targets;
        }
    }
}
