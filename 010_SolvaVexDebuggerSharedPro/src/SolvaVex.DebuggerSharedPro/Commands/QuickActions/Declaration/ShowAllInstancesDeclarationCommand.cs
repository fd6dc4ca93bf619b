/*
 * Asks ShowAllInstancesService to show all instances of the type whose declaration is under the
 * caret. The command is enabled only when the debug controller allows evaluation now and the
 * declaration is a type declaration. Execution relies on that check for its cast, and it passes
 * the type's fully qualified name with a null second argument.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Commands;
using DebuggerShared.ContextActions.DeclarationActions;
using DebuggerShared.Roslyn;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.DebuggerSharedPro.Visualizer.DumpHeapVisualizer;
using SafeDebuggerShared.Services.Telemetries;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Declaration
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShowAllInstancesDeclarationCommand : OzCommand<DeclarationContextData>
    {
        private readonly DebugController _debugController;
        private readonly ShowAllInstancesService _service;

        [ImportingConstructor]
        public ShowAllInstancesDeclarationCommand(DebugController debugController, ShowAllInstancesService service)
        {
            try
            {
                _debugController = debugController;
                _service = service;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public override TelemetryAction GetTelemetryAction(DeclarationContextData context)
        {
            return TelemetryAction.ShowAllInstances;
        }

        protected override bool CanExecuteImpl(DeclarationContextData context) =>
            _debugController.CanEvaluateExpressionsNow() && context.Declaration is TypeDeclarationSyntax;

        protected override void ExecuteImpl(DeclarationContextData context)
        {
            // The cast cannot fail once CanExecuteImpl has passed, because that method already
            // tested the declaration with is. The null second argument names no member, unlike the
            // value-in-all-instances command.
            _service.Show(((TypeDeclarationSyntax)context.Declaration).GetFullyQualifiedName(), null);
        }
    }
}
