/*
 * Runs a foreach loop forward to a chosen iteration without stopping at the user's breakpoints.
 * SkipToIteration disables every enabled breakpoint and remembers their names. It then adds a
 * hit-count breakpoint at the start of the loop body, plus guard breakpoints on returns,
 * loop-exiting breaks and the catch clauses of enclosing try statements, and resumes the debugger.
 * All added breakpoints are limited to the stopped thread. The next break-state change, or
 * entering design mode, ends the operation: the remembered breakpoints are re-enabled by name and
 * every added breakpoint is deleted, with _skipOperationInProgress keeping unrelated breaks from
 * touching breakpoints.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extensions.System_Extensions.String_Extensions;
using DebuggerShared.Infrastructure;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.UI;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Extension_Methods;
using EnvDTE;
using EnvDTE90a;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.Infrastructure.Common.Extensions.System_Extensions.String_Extensions;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.InternalInfrastructure.Logging.EventsCaptureTool;
using VsDebugger = DebuggerShared.VsDebugger;

namespace SolvaVex.DebuggerSharedPro.Visualizer.ForEach
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public partial class SkipToIterationController
    {
        private readonly DebugController _debugController;
        private readonly Debugger4 _debugger;
        /// <summary>
        /// Names of the breakpoints this class disabled, so that exactly those are re-enabled
        /// later.
        /// </summary>
        private readonly List<string> _disabledUserBreakpoints;
        /// <summary>
        /// Identifiers of the breakpoints added for the current skip, deleted when the skip ends.
        /// </summary>
        private readonly List<BreakpointIdentifier> _skipBreakpoints;
        private bool _skipOperationInProgress;
        private readonly BreakpointsManager _breakpointsManager;
        private readonly BreakpointsService _breakpointsService;

        [ImportingConstructor]
        public SkipToIterationController(DebugController debugController, 
            BreakpointsManager breakpointsManager,
            BreakpointsService breakpointsService)
        {
            try
            {
                _debugController = debugController;
                _debugger = VisualStudioServices.DteDebugger;
                _disabledUserBreakpoints = new List<string>();
                _skipBreakpoints = new List<BreakpointIdentifier>();
                // Subscribing here lets the first break after resuming end the skip operation.
                _debugController.BreakStateChanged += OnBreakStateChanged;
                _breakpointsManager = breakpointsManager;
                _breakpointsService = breakpointsService;
            }
            catch (Exception ex)
            {
                global::DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex, global::DebuggerShared.Services.ErrorNotification.WarnOrErrorLevel.NonCriticalError);
            }
        }

        private void OnBreakStateChanged(object sender, DebuggerBreakStateData e)
        {
            OnBreakStateChanged(e);
        }

        public void OnBreakStateChanged(DebuggerBreakStateData breakState)
        {
            if (!_skipOperationInProgress)
                return;

            EndSkipOperation();
        }

        public void OnBeforeEnterDesignMode()
        {
            EndSkipOperation();
        }

        /// <summary>
        /// The target must be greater than fe.CurrentIteration. The flag is set before the checks,
        /// so the cleanup in EndSkipOperation still runs at the next break even when a check
        /// throws.
        /// </summary>
        public void SkipToIteration(ForeachStatementData fe, int iterationToSkipTo)
        {
            _skipOperationInProgress = true;
            DebuggerBreakStateData state = _debugController.BreakStateData;
            if (fe.CurrentIteration >= iterationToSkipTo)
                throw new InvalidOperationException("Cannot skip to an item that was already iterated.");

            if (!CanSkipToIteration(fe, iterationToSkipTo))
                throw new NotSupportedException("Skip to item is not possible if there's a 'goto' or 'yield return' statement inside the foreach loop.");

            // User breakpoints are disabled before the skip breakpoints are created, so the new
            // ones are not among those disabled.
            DisableUserBreakpoints();

            CreateSkipToIterationBreakpoints(fe, state, iterationToSkipTo);

            // Resumes without waiting for the next break; that break then raises
            // BreakStateChanged, which triggers the cleanup.
            _debugger.Go(false);
        }

        /// <summary>
        /// Yields every catch clause of every try statement enclosing the loop, innermost try
        /// first, so an exception caught there during the skip stops the debugger.
        /// </summary>
        private static IEnumerable<SyntaxNode> GetSurroundingCatchFinallyBlocks(ForEachStatementSyntax foreachStatement)
        {
            foreach (TryStatementSyntax t in foreachStatement.Ancestors().OfType<TryStatementSyntax>())
            {
                foreach (CatchClauseSyntax catchBlock in t.Catches)
                {
                    yield return catchBlock;
                }
            }
        }

        /// <summary>
        /// Returns true for any return statement. A break counts only when the nearest enclosing
        /// foreach, for, while, do or switch is this loop, because a break inside a nested loop or
        /// switch ends only that construct.
        /// </summary>
        private static bool IsBreakOrReturn(SyntaxNode node, ForEachStatementSyntax foreachStatement)
        {
            if (node is ReturnStatementSyntax)
                return true;

            if (node is BreakStatementSyntax)
            {
                if (node.Ancestors(true).FirstOrDefault(p =>
                             p is ForEachStatementSyntax ||
                             p is SwitchStatementSyntax ||
                             p is ForStatementSyntax ||
                             p is WhileStatementSyntax ||
                             p is DoStatementSyntax)
                         == foreachStatement)
                    return true;
            }
            return false;
        }

        private void CreateSkipToIterationBreakpoints(ForeachStatementData fe, DebuggerBreakStateData state, int iterationToSkipTo)
        {
            // Example: stopped at iteration 2 and skipping to 5 gives 3, which becomes the hit
            // count below.
            int iterationsToSkip = iterationToSkipTo - fe.CurrentIteration;

            DebuggerBreakParseData parseData = _debugController.GetUpdatedParseData();
            if (parseData == null)
                throw new ApplicationException("Cannot skip to iteration, parseData is null");


            // OnBreakStateChanged skips right after the foreach statement has started (or after every iteration), but before the Current property is updated
            // This is a problem when the skipping breakpoint is on a return statement inside the foreach statement, since we need to get to the next 
            // iteration before evaluating the current item. so, we're adding one more iteration to account for this.
            if (fe.ForeachStatement.Type.SpanStart == parseData.DebuggerPosition)
                iterationsToSkip++;
            // For arrays the same extra iteration is added when the debugger is stopped on the in
            // keyword. For example, 3 iterations to skip from there becomes a hit count of 4.
            if (fe.ForeachStatement.InKeyword.SpanStart == parseData.DebuggerPosition && fe.IsArray)
                iterationsToSkip++;

            // The main breakpoint sits at the first position of the loop body, which is reached
            // once per iteration.
            var debuggerPosition = fe.ForeachStatement.Statement.GetStartLocation();
            var location = new FileBreakpointLocation(state.CodeFileName, debuggerPosition.Line, debuggerPosition.Column);

            var breakpointData = new SkipToIterationBreakpointAdditionalData() { BreakpointKind = BreakpointInfoKind.SkipToIteration };

            // Every skip breakpoint gets this condition so that other threads running the same
            // code do not end the skip early.
            var condition = "ThreadId = " + state.Win32ThreadId;
            // With dbgHitCountTypeEqual the breakpoint breaks only on the hit whose count equals
            // iterationsToSkip.
            var breakpoint = _breakpointsManager.AddOrUpdateBreakpoint(
                Guid.NewGuid(),
                location,
                breakpointData, null,
                condition,
                iterationsToSkip,
                dbgHitCountType.dbgHitCountTypeEqual);
            _skipBreakpoints.Add(breakpoint.Identifier);

            // These guard breakpoints cover ways of leaving the loop before the target iteration.
            // They have no hit count, so any hit on the stopped thread breaks.
            var gotosOrReturns = fe.ForeachStatement.DescendantNodesAndSelf().Where(n => IsBreakOrReturn(n, fe.ForeachStatement));

            var catchFinallybBlocks = GetSurroundingCatchFinallyBlocks(fe.ForeachStatement);


            foreach (var node in gotosOrReturns.Concat(catchFinallybBlocks))
            {
                var newLocation = new FileBreakpointLocation(state.CodeFileName, node.GetStartLocation().Line, node.GetStartLocation().Column);
                var newBreakpointData = new SkipToIterationBreakpointAdditionalData { BreakpointKind = BreakpointInfoKind.SkipToIterationSideEffect };
                var newBreakpoint = _breakpointsManager.AddOrUpdateBreakpoint(Guid.NewGuid(), newLocation, newBreakpointData, null, condition, 0, dbgHitCountType.dbgHitCountTypeNone);
                _skipBreakpoints.Add(newBreakpoint.Identifier);
            }
        }

        /// <summary>
        /// Deletes each recorded skip breakpoint when the service is available, and clears the list
        /// in either case.
        /// </summary>
        private void DeleteSkipToIterationBreakpoints()
        {
            if (_breakpointsService != null)
            {
                _skipBreakpoints.ForEach(_breakpointsService.DeleteBreakpoint);
            }
            _skipBreakpoints.Clear();
        }

        private void DisableUserBreakpoints()
        {
            // Clearing first means only breakpoints disabled by this skip are restored afterwards.
            _disabledUserBreakpoints.Clear();

            foreach (Breakpoint bp in _debugger.Breakpoints.Cast<Breakpoint>().Where(bp => bp.Enabled))
            {
                bp.Enabled = false;
                _disabledUserBreakpoints.Add(bp.Name);
            }
        }

        /// <summary>
        /// Cleanup runs only while a skip is in progress, so repeated calls have no further effect
        /// and leave the user's breakpoints alone otherwise.
        /// </summary>
        private void EndSkipOperation()
        {
            if (_skipOperationInProgress)
            {
                RestoreUserBreakpoints();
                DeleteSkipToIterationBreakpoints();
            }
            _skipOperationInProgress = false;
        }

        private void OnThreadKilled()
        {
            EndSkipOperation();
        }

        private void RestoreUserBreakpoints()
        {
            // Breakpoints are matched by name against the recorded list, so every current
            // breakpoint with a recorded name is enabled again.
            foreach (Breakpoint matchingBreakpoint in
                _debugger.Breakpoints.Cast<Breakpoint>().ToList().Where(bp => bp.Name.In(_disabledUserBreakpoints)))
            {
                matchingBreakpoint.Enabled = true;
            }
            _disabledUserBreakpoints.Clear();
        }
    }
}
