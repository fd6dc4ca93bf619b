using System;
using System.Collections.Immutable;
using DebuggerShared.Visualizer.Factory;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.ContextActions
{
    /// <summary>
    /// The code under the caret in a source file, and how it stands to the debugger's position: what the quick actions
    /// of the caret margin item act on.
    /// </summary>
    public class CaretContextData : ContextData
    {
        /// <summary>The caret is in the code editor, none of SolvaVex's own views.</summary>
        public CaretContextData() : base(SolvaVexContext.None)
        {
        }

        public Version VisualStudioVersion { get; set; }

        /// <summary>The debugger's mode when the context was made (design, run or break).</summary>
        public dbgDebugMode Mode { get; set; }

        public DebuggerPosition CaretLocation { get; set; }

        public string CurrentFileFullPath { get; set; }

        public SyntaxTree CurrentFileSyntaxTree { get; set; }

        public SemanticModel SemanticModel { get; set; }

        public SyntaxNode NodeUnderCaret { get; set; }

        /// <summary>The whole expression the caret is in (a member access or call as a whole).</summary>
        public ExpressionSyntax ExpressionUnderCaret { get; set; }

        public string ExpressionText { get; set; }

        public ISymbol SymbolUnderCaret { get; set; }

        public ITypeSymbol SymbolTypeUnderCaret { get; set; }

        /// <summary>The selected text, whitespace normalized.</summary>
        public string TextSelection { get; set; }

        public bool HasTextSelection => !string.IsNullOrWhiteSpace(TextSelection);

        /// <summary>The caret is inside a method, accessor, local function or lambda.</summary>
        public bool IsInsideExecutableBlock { get; set; }

        /// <summary>The caret is on the statement the debugger executes next.</summary>
        public bool CaretOnCurrentInstruction { get; set; }

        /// <summary>The caret is inside the code the debugger is stopped in.</summary>
        public bool CaretInDebuggedContext { get; set; }

        /// <summary>The debugger's position as an offset into <see cref="CurrentFileSyntaxTree"/> (when the caret is in the debugged file).</summary>
        public int DebuggerPosition { get; set; }

        public ImmutableArray<ISymbol> SymbolsAvailableAtDebuggerPosition { get; set; }
    }
}
