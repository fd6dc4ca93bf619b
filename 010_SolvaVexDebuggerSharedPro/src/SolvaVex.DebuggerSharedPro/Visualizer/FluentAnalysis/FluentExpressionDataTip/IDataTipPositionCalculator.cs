using System.Windows;
using Microsoft.CodeAnalysis;
using SolvaVex.DebuggerSharedPro.Hud.PartDataTip;


namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionDataTip
{
    /// <summary>
    /// Allows to provide custom calculations for fluent part data tip position.
    /// A use case is when the default part position behaviour is not observed
    /// </summary>
    public interface IDataTipPositionCalculator
    {
        /// <summary>
        /// The order of invoking the calculator
        /// </summary>
        float Order { get; }

        /// <summary>
        /// Calculate position if the node should be overriden(no default position should be used)
        /// </summary>
        /// <param name="syntaxNode">SyntaxNode of the part</param>
        /// <param name="windowTopLeftInWindowCoordinates">output param of the calculated position</param>
        /// <returns>true if calculated, false otherwise</returns>
        bool TryCalculateDataTipPositionForNode(SyntaxNode syntaxNode, Point lineLeftPositionInWindowCoordinates, out Point windowTopLeftInWindowCoordinates);


        /// <summary>
        /// Called after the data tip window has been placed on the screen.
        /// Provides opportunity to fix the location further
        /// </summary>
        /// <returns>true if a new position was calculated</returns>
        bool TryFixWindowPossitionIfNeeded(SyntaxNode partSyntaxNode, PartDataTipWindow windowToShow);
    }
}
