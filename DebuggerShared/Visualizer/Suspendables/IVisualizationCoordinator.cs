using System;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Visualizer.Suspendables
{
    /// <summary>Keeps HUD visualizations that depend on each other from drawing over the same code.</summary>
    public interface IVisualizationCoordinator
    {
        bool CanVisualize(Type visualizationType, SyntaxNodeOrToken nodeToVisualize);

        /// <summary>Notes that a visualization shows <paramref name="nodeToVisualize"/>, until the result is disposed.</summary>
        IDisposable MarkAsVisualized(Type visualizationType, SyntaxNodeOrToken nodeToVisualize);
    }
}
