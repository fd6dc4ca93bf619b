using System;
using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod
{
    /// <summary>The loops of the last prediction, and the iteration the user looks at in each.</summary>
    public interface IPredictState
    {
        IEnumerable<PredictLoopState> InnerStatesFlatten { get; }

        PredictLoopState GetPart(SyntaxNode node);

        PredictLoopState GetPart(VisualizationTarget visualizationTarget);

        event EventHandler<LoopPartIterationChangedArgs> IterationChanged;
    }
}
