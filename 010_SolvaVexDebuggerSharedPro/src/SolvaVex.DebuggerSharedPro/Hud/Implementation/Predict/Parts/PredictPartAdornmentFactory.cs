/*
 * MEF-exported factory that builds the interline adornment for a predict part. It creates a
 * PredictPartView and a PredictPartViewModel over the part the predict state holds for the target.
 * The constructor logs any exception without showing the error notification UI.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Helpers;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Precognition;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Parts
{
	[Export]
	class PredictPartAdornmentFactory : InterlineAnnotationAdornmentFactory
	{
		private readonly PredictOrchestrator _predictOrchestrator;
		private readonly IPredictState _predictState;

		[ImportingConstructor]
		public PredictPartAdornmentFactory(IPredictState predictState, PredictOrchestrator predictOrchestrator)
		{
			try
			{
				_predictOrchestrator = predictOrchestrator;
				_predictState = predictState;
			}
			catch (Exception ex)
			{
				ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
			}
		}

		protected override FrameworkElement CreateView() => new PredictPartView();

		public override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget)
		{
			var part = _predictState.GetPart(visualizationTarget);
			// The part is cast to PredictLoopState, so a target whose part is of another kind
			// throws InvalidCastException.
			return new PredictPartViewModel(_predictOrchestrator, _predictState, (PredictLoopState)part);
		}
	}
}
