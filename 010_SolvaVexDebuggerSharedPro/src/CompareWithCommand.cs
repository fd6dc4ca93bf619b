/*
 * Adds the selected value as a comparison operand to ComparisonOrchestrator, which already holds a
 * left side. CanExecuteImpl checks, in order, the left side, the selected value, evaluability,
 * whether the orchestrator accepts the candidate, and whether the concrete types can be compared.
 * ExecuteImpl builds a candidate the same way and passes it to AddComparisonOperand.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Context;
using DebuggerShared.Commands;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;
using SolvaVex.Infrastructure.DataValues;
using SafeDebuggerShared.Services.Telemetries;

namespace SolvaVex.DebuggerSharedPro.Commands.Context
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class CompareWithCommand : ContextCommand
	{
		private readonly ComparisonOrchestrator _comparisonOrchestrator;

		[ImportingConstructor]
		public CompareWithCommand(ComparisonOrchestrator comparisonOrchestrator)
		{
			try
			{
				_comparisonOrchestrator = comparisonOrchestrator;
			}
			catch (Exception ex)
			{
				ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
			}
		}

		public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
		{
			return TelemetryAction.AddComparedValue_WatchTree;
		}

		protected override bool CanExecuteImpl(ExpressionTextAndValue context)
		{
			// Without a left side that has a declared type there is nothing to compare against, so
			// the action stays disabled.
			IDataValue leftSide = _comparisonOrchestrator.LeftSide;
			if (leftSide == null || leftSide.GetDeclaredType()==null)
				return false;

			// Values that stand for a type or are null are refused before any candidate is built.
			if (context.Value.RepresentsType || //no type yet
			    context.Value.IsNull)
			{
				return false;
			}

		    if (!CanEvaluateExpressionInTheFuture(context))
		        return false;

			// A candidate is built here only to ask the orchestrator; ExecuteImpl builds a fresh
			// one.
			if (!_comparisonOrchestrator.CanAddComparisonOperand(CreateCandidate(context)))
				return false;

			// Comparability is decided on the concrete runtime types of both sides, not on their
			// declared types.
			return ComparisonCandidateFinder.AreTypesComparable(
				context.Value.GetConcreteType(),
				leftSide.GetConcreteType());
		}

		protected override void ExecuteImpl(ExpressionTextAndValue context)
		{
			var candidate = CreateCandidate(context);
			_comparisonOrchestrator.AddComparisonOperand(candidate);
		}

		/// <summary>
		/// The kind is always Property; the Lazy captures the context and returns its existing
		/// Value on first access.
		/// </summary>
		private static ComparisonCandidate CreateCandidate(ExpressionTextAndValue context)
		{
			return new ComparisonCandidate(
				ComparisonCandidateType.Property,
				context.DisplayName,
				context.Value.GetConcreteType(),
				new Lazy<IDataValue>(()=>context.Value));
		}
	}
}
