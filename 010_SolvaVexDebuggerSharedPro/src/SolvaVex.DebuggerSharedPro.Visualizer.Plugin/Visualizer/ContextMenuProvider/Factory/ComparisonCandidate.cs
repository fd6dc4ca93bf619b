/*
 * Bundles a comparison candidate's kind, name and Roslyn type symbol with a value produced lazily:
 * the Lazy is evaluated on the first read of CandidateValue, and its result is returned on later
 * reads.
 */
using System;
using System.Diagnostics;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory
{
    public class ComparisonCandidate
    {
        private readonly Lazy<IDataValue> _candidateValue;

        public ComparisonCandidate(ComparisonCandidateType comparisonCandidateType, string name, ITypeSymbol symbol,
            Lazy<IDataValue> candidateValue)
        {
            ComparisonCandidateType = comparisonCandidateType;
            Name = name;
            TypeSymbol = symbol;
            _candidateValue = candidateValue;
        }

        public string Name { get; private set; }
        public ComparisonCandidateType ComparisonCandidateType { get; private set; }
        public ITypeSymbol TypeSymbol { get; private set; }

        /// <summary>
        /// Hidden from debugger variable windows, so inspecting a candidate does not force the
        /// value to be evaluated.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public IDataValue CandidateValue => _candidateValue.Value;
    }
}
