using System;
using DebuggerShared.Hud.Implementation.Simplify;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.TextManager.Interop;
using SafeDebuggerShared.Visualizer.DataTip_replacement;

namespace DebuggerShared.Visualizer.DataTip_replacement
{
    /// <summary>Shows SolvaVex's data tip in place of Visual Studio's, and closes it.</summary>
    public interface IDataTipProvider
    {
        /// <summary>The open data tip window, or null.</summary>
        DataTipWindowBase Window { get; }

        /// <summary>Set while no data tip may open (e.g. while Visual Studio's own quick info is wanted).</summary>
        bool AvoidShowingDataTip { get; set; }

        event Action<DataTipInfo, SyntaxTree> DataTipShown;

        void CloseDataTipIfOpen();

        /// <summary>Shows the data tip of the code at <paramref name="token"/> (Predict's values inside its method, the debugger's elsewhere).</summary>
        void ShowDataTip(SyntaxTree syntaxTree, SyntaxToken token, SemanticModel semanticModel, IVsTextView activeCodeView, CompleteExpressionViewModelRepository repository);
    }
}
