using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod
{
    [Export(typeof(IPredictState))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PredictState : IPredictState
    {
        private IReadOnlyList<PredictLoopState> _parts = new PredictLoopState[0];

        public IEnumerable<PredictLoopState> InnerStatesFlatten => _parts;

        public event EventHandler<LoopPartIterationChangedArgs> IterationChanged;

        /// <summary>The loop predicted for <paramref name="node"/> (of this or of an equal version of the document).</summary>
        public PredictLoopState GetPart(SyntaxNode node)
        {
            if (node == null)
            {
                return null;
            }
            return _parts.FirstOrDefault(p => p.Node.Span == node.Span && p.Node.RawKind == node.RawKind);
        }

        public PredictLoopState GetPart(VisualizationTarget visualizationTarget)
        {
            return GetPart(visualizationTarget?.SyntaxNodeOrToken.AsNode());
        }

        internal void SetParts(IReadOnlyList<PredictLoopState> parts)
        {
            _parts = parts;
        }

        internal void SetCurrentIteration(PredictLoopState part, int iterationOneBased)
        {
            part.CurrentIterationOneBased = Math.Max(0, Math.Min(iterationOneBased, part.TotalIterationsOneBased));
            IterationChanged?.Invoke(this, new LoopPartIterationChangedArgs(part));
        }
    }
}
