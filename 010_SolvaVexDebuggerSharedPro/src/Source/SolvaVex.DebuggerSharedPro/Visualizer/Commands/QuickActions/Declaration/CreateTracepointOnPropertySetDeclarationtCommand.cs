/*
 * Creates a tracepoint that fires whenever a property with a setter is assigned. ExecuteImpl
 * resolves the property's declared symbol through the semantic model that IRoslynServices supplies
 * for the property's syntax tree. It then hands that symbol to the tracepoint editor controller.
 * Both dependencies arrive through MEF and are stored in the constructor. A failure there is
 * logged without UI, leaving the fields unset.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Commands;
using DebuggerShared.ContextActions.DeclarationActions;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using SolvaVex.DebuggerSharedPro.Services;

using SolvaVex.Infrastructure.Common;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.Services.Telemetries;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis;

using SolvaVex.DebuggerSharedPro.ContextActions.DeclarationActions;
using DebuggerShared.Services.ErrorNotification;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Declaration
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class CreateTracepointOnPropertySetDeclarationCommand : OzCommand<DeclarationContextData>
    {

        private readonly TracepointEditorWindowController _controller;
        private IRoslynServices _roslynServices;

        [ImportingConstructor]
        public CreateTracepointOnPropertySetDeclarationCommand(TracepointEditorWindowController controller, IRoslynServices roslynServices)
        {
            
            try
            {
                _controller = controller;
                _roslynServices = roslynServices;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public override TelemetryAction GetTelemetryAction(DeclarationContextData context)
        {
            return TelemetryAction.QuickActionTracepointOnPropertyChange;
        }

        protected override bool CanExecuteImpl(DeclarationContextData context)
        {
            // Read-only and getter-only properties are excluded, so ExecuteImpl always receives a
            // property that has a setter.
            return context.Declaration is PropertyDeclarationSyntax p && p.HasSetter();
        }

        protected override void ExecuteImpl(DeclarationContextData context)
        {           
            var property = (PropertyDeclarationSyntax)context.Declaration;
            // The symbol comes from semantic analysis, not syntax, so the controller works with
            // the property itself rather than its text span.
            var propertySymbol = _roslynServices.GetSemanticModel(property.SyntaxTree).GetDeclaredSymbol(property);
            _controller.AddSetterOnProperty(propertySymbol);
        }
    }
}
