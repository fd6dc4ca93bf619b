using System;
using System.Collections.Generic;
using DebuggerShared.Visualizer;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Moq;
using SolvaVex.DebuggerSharedPro.Commands.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer;
using Xunit;

namespace SolvaVex.Tests.FluentAnalysis
{
    public class PartAnnotationCommandsTests
    {
        /// <summary>Moves the selected part's destination index as the orchestrator does, and records each move.</summary>
        private class RecordingOrchestrator : IFluentExpressionOrchestrator
        {
            private readonly FluentPart _selectedPart;
            public readonly List<int> Moves = new List<int>();

            public RecordingOrchestrator(FluentPart selectedPart) => _selectedPart = selectedPart;

            public void UpdateDestinationIndexForSelectedPart(int producedIndex)
            {
                Moves.Add(producedIndex);
                _selectedPart.UpdateLocation(null, null, producedIndex);
            }

            public bool UpdatingSelectedPart => false;
            public void Update(DebuggerBreakParseData parseData) => throw new NotSupportedException();
            public void UpdateSelectedPart(FluentPart partToSelect) => throw new NotSupportedException();
            public void UpdateSelectedPartIfNecessary(FluentPart associatedViewModelPart) => throw new NotSupportedException();
            public void HighlightPart(FluentPart partToHighlight) => throw new NotSupportedException();
            public void UpdateDestinationIndex(FluentPart fluentPart, int producedIndex) => throw new NotSupportedException();
            public void UpdateSelectedIndexesForSelectedPart(int? sourceIndex, NodeIdentifier selectedNodeIdentifier, int? destinationIndex) => throw new NotSupportedException();
            public void UpdateSelectedIndexes(FluentPart fluentPart, int? sourceIndex, NodeIdentifier selectedNodeIdentifier, int? destinationIndex) => throw new NotSupportedException();
            public void UpdateSelectedIndexesInternal(FluentPart fluentPart, int? sourceIndex, NodeIdentifier selectedNodeIdentifier, int? destinationIndex, bool forceUpdate) => throw new NotSupportedException();
            public void Mute() => throw new NotSupportedException();
            public void UpdateAnnotations() => throw new NotSupportedException();
            public void ClearAll() => throw new NotSupportedException();
        }

        private static FluentPart NewPart()
        {
            var query = (InvocationExpressionSyntax)SyntaxFactory.ParseExpression("items.Where(x => x > 1)");
            return new FluentPart(1, query, query, query, false, false, false);
        }

        [Fact]
        public void NextAndPrevious_WalkTheSelectedPartsResultsWithinTheirCount()
        {
            var selected = NewPart();
            selected.DestinationCount = 3;
            selected.UpdateLocation(null, null, 1);
            var state = new Mock<IFluentPartState>();
            state.Setup(s => s.SelectedPart).Returns(selected);
            var orchestrator = new RecordingOrchestrator(selected);
            var next = new ShowNextPartAnnotationCommand(orchestrator, state.Object);
            var previous = new ShowPreviousPartAnnotationCommand(orchestrator, state.Object);
            var context = new OpenFluentFlowPartContextData(selected);

            next.Execute(context);
            Assert.False(next.CanExecute(context)); // the last of three results
            next.Execute(context);
            previous.Execute(context);
            previous.Execute(context);
            Assert.False(previous.CanExecute(context)); // the first
            previous.Execute(context);
            Assert.Equal(new[] { 2, 1, 0 }, orchestrator.Moves);

            // A part that is not the selected one moves nothing.
            Assert.False(next.CanExecute(new OpenFluentFlowPartContextData(NewPart())));
        }
    }
}
