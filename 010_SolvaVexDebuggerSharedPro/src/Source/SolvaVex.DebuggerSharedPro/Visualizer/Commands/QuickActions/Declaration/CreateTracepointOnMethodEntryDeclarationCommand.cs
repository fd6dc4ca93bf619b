/*
 * Adds a tracepoint on entry to a method, constructor or other method-like declaration. Its
 * message names the member and shows every parameter's value. ExecuteImpl takes the start of the
 * declaration's associated block as the location. It builds the message through
 * FormatOnEntryMessage and FormatParameters, then hands both to the injected tracepoint editor
 * controller. CanExecuteImpl admits only BaseMethodDeclarationSyntax, which the cast in
 * FormatParameters depends on. Constructor failures are logged without showing UI, leaving the
 * controller unset.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Commands;
using DebuggerShared.ContextActions.DeclarationActions;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using SolvaVex.DebuggerSharedPro.Services;

using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.Common.Utils;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.Services.Telemetries;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DebuggerShared.Services.ErrorNotification;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Declaration
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class CreateTracepointOnMethodEntryDeclarationCommand : OzCommand<DeclarationContextData>
    {
        private readonly TracepointEditorWindowController _controller;

        [ImportingConstructor]
        public CreateTracepointOnMethodEntryDeclarationCommand(TracepointEditorWindowController controller)
        {
            // A failure here is logged silently, so the part can still be composed.
            try
            {
                _controller = controller;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public override TelemetryAction GetTelemetryAction(DeclarationContextData context)
        {
            return TelemetryAction.QuickActionTracepointOnMethodEntry;
        }

        protected override bool CanExecuteImpl(DeclarationContextData context)
        {
            // Accepts every BaseMethodDeclarationSyntax kind, including constructors, operators
            // and destructors.
            return context.Declaration is BaseMethodDeclarationSyntax;
        }

        protected override void ExecuteImpl(DeclarationContextData context)
        {
            var start = context.Declaration.GetAssociatedBlock().GetStartLocation();

            // The location, fresh additional data and the entry message are passed together with a
            // true flag.
            _controller.AddTracepoint(
                new FileBreakpointLocation(context.DocumentFullPath, start.Line, start.Column),
                new TracepointAdditionalData(), 
                FormatOnEntryMessage(context),
                true);
        }

        private string FormatOnEntryMessage(DeclarationContextData context)
        {
            // A constructor in class Foo gives "Entered Foo's constructor"; a method keeps its
            // plain name.
            var name = context.Declaration.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.ConstructorDeclaration) ? context.Name + "'s constructor" : context.Name;
            return $"Entered {name}" + FormatParameters(context);
        }

        private string FormatParameters(DeclarationContextData context)
        {
            var d = (BaseMethodDeclarationSyntax)context.Declaration;
            if (d.ParameterList.Parameters.Any())
            {
                // A method Add(int a, int b) gives ": (a = {a}, b = {b})", so the full message
                // reads "Entered Add: (a = {a}, b = {b})". With no parameters the suffix is empty.
                return $": ({d.ParameterList.Parameters.Select(FormatParameterValue).ToDelimitedString(", ")})";
            }

            return string.Empty;
        }

        private static string FormatParameterValue(ParameterSyntax p)
        {
            // The triple braces emit literal braces around the name, so the tracepoint message
            // evaluates the parameter at run time.
            return p.Identifier.Text + $" = {{{p.Identifier.Text}}}";
        }
    }
}
