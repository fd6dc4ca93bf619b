using SolvaVex.Infrastructure.Common.Services;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

namespace DebuggerShared.Visualizer
{
    /// <summary>The code where the debugger broke: the parsed file, its semantic model and the debugger's position in it.</summary>
    public class DebuggerBreakParseData
    {
        public DebuggerBreakParseData(string parsedFilePath, SyntaxTree syntaxTree, SemanticModel semanticModel, DebuggerPosition debuggerLocation)
        {
            ParsedFilePath = parsedFilePath;
            SyntaxTree = syntaxTree;
            SemanticModel = semanticModel;
            DebuggerLocation = debuggerLocation;
            TextLineCollection lines = syntaxTree.GetText().Lines;
            int line = System.Math.Min(System.Math.Max(debuggerLocation.Line - 1, 0), lines.Count - 1);
            DebuggerPosition = System.Math.Min(lines[line].Start + System.Math.Max(debuggerLocation.Column - 1, 0), lines[line].End);
            DebuggedCodeContext = syntaxTree.GetRoot().FindToken(DebuggerPosition).Parent?.AncestorsAndSelf().FirstOrDefault(IsExecutableContext);
        }

        public string ParsedFilePath { get; }

        public SyntaxTree SyntaxTree { get; }

        public SemanticModel SemanticModel { get; }

        /// <summary>The debugger's position as line and column, counted from 1.</summary>
        public DebuggerPosition DebuggerLocation { get; }

        /// <summary>The debugger's position as an offset into the syntax tree.</summary>
        public int DebuggerPosition { get; }

        /// <summary>The semantic model with the debugger's position in it.</summary>
        public SolvaVex.Infrastructure.Roslyn.SemanticPosition SemanticPosition => new SolvaVex.Infrastructure.Roslyn.SemanticPosition(SemanticModel, DebuggerPosition);

        /// <summary>The symbols the code can name at the debugger's position (locals, parameters, members, types).</summary>
        public System.Collections.Immutable.ImmutableArray<ISymbol> SymbolsAvailableAtDebuggerPosition => SemanticModel.LookupSymbols(DebuggerPosition);

        /// <summary>The most nested method, accessor, local function or lambda that holds the debugger's position.</summary>
        public SyntaxNode DebuggedCodeContext { get; }

        /// <summary>The statement the debugger stands on (executed next), or null where it stands on none.</summary>
        public StatementSyntax NextStatementToExecute =>
            SyntaxTree.GetRoot().FindToken(DebuggerPosition).Parent?.AncestorsAndSelf().OfType<StatementSyntax>().FirstOrDefault();

        /// <summary>Whether the position is inside the code the debugger is stopped in (<see cref="DebuggedCodeContext"/>).</summary>
        public bool IsInsideDebuggedContext(DebuggerPosition position) =>
            DebuggedCodeContext != null && DebuggerShared.Roslyn.CodeRangeExtensions.IsInside(position, DebuggerShared.Roslyn.CodeRangeExtensions.GetCodeRange(DebuggedCodeContext));

        /// <summary>
        /// The nodes of type <typeparamref name="T"/> that lie within the debugger's location (from its position to the end
        /// of its line), in document order, outer nodes before the nodes they hold.
        /// </summary>
        public System.Collections.Generic.IEnumerable<T> GetDebuggerLocationContainedNodes<T>() where T : SyntaxNode
        {
            TextSpan location = TextSpan.FromBounds(DebuggerPosition, SyntaxTree.GetText().Lines.GetLineFromPosition(DebuggerPosition).End);
            return SyntaxTree.GetRoot().DescendantNodes(location).OfType<T>().Where(node => location.Contains(node.Span));
        }

        private static bool IsExecutableContext(SyntaxNode node)
        {
            return node is BaseMethodDeclarationSyntax || node is AccessorDeclarationSyntax ||
                   node is LocalFunctionStatementSyntax || node is AnonymousFunctionExpressionSyntax ||
                   node is ArrowExpressionClauseSyntax && node.Parent is PropertyDeclarationSyntax;
        }
    }
}
