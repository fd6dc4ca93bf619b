/*
 * Shows the exceptions visualizer for a context value whose declared type is an exception.
 * CanExecuteImpl rules out the object browser context, type entries, null and blank values, and
 * special nodes, then checks the declared type against System.Exception. ExecuteImpl builds an
 * ExceptionModel from the value and passes it to ExceptionsVisualizerEngine.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared;
using DebuggerShared.Commands.Context;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.Exceptions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Exceptions;
using DebuggerShared.Visualizer.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer;
using SolvaVex.DebuggerSharedPro.Visualizer.Exceptions;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.Roslyn;

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShowExceptionTrailContextCommand : ContextCommand
    {
        private readonly ExceptionsVisualizerEngine _engine;

        [ImportingConstructor]
        public ShowExceptionTrailContextCommand(ExceptionsVisualizerEngine engine)
        {
            // The engine comes from MEF. Any exception while assigning it is logged without
            // showing an error UI.
            try
            {
                _engine = engine;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Error);
            }
        }

        public override SafeDebuggerShared.Services.Telemetries.TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
        {
            return SafeDebuggerShared.Services.Telemetries.TelemetryAction.AddPins;
        }

        protected override bool CanExecuteImpl(ExpressionTextAndValue etav)
        {
            var value = etav.Value;
            // Values in the object browser context never enable the command, whatever their type.
            if (etav.SolvaVexContext == SolvaVexContext.ObjectBrowser)
            {
                return false;
            }
            // The display name decides whether the value is a special node. Any classification
            // other than None disables the command, as do type entries, null values and
            // BlankDataValue placeholders.
            var specialMemberType = DebugNodeClassifier.GetSpecialMemberType(value.DisplayName);
            if (value.RepresentsType || value.IsNull || value is BlankDataValue || specialMemberType != SpecialNodeType.None)
            {
                return false;
            }
            // Derived types count too, so an InvalidOperationException value or a custom exception
            // subclass enables the command.
            return value.GetDeclaredType().IsOrDerivesFrom(typeof (Exception));
        }


        protected override void ExecuteImpl(ExpressionTextAndValue etav)
        {
            ExceptionModel exceptionModel;
            string buildError;
            ExceptionModel.TryCreateExceptionModel(etav.Value, out exceptionModel, out buildError);

            _engine.Show(exceptionModel);
        }
    }
}
