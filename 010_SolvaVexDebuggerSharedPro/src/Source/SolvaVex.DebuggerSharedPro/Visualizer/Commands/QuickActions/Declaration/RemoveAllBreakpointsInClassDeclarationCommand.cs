/*
 * Deletes every breakpoint located inside a type declaration's source range in the current
 * document. The action is offered only when at least one such breakpoint exists. CanExecuteImpl
 * checks locations reported for the document path. ExecuteImpl walks the debugger's whole
 * breakpoint collection as Breakpoint3 objects and filters it by exact file path and by position
 * inside the declaration's code range. Nested types fall within the range, so their breakpoints
 * are removed too.
 */
using System.ComponentModel.Composition;
using System.Linq;

using DebuggerShared.Commands;
using DebuggerShared.ContextActions.DeclarationActions;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;

using EnvDTE90a;

using Microsoft.CodeAnalysis.CSharp.Syntax;

using SolvaVex.Infrastructure.Common.Services;
// using DebuggerShared.Services.Telemetries; (no source holds this namespace; the telemetry actions are SafeDebuggerShared's)
using SafeDebuggerShared.Services.Telemetries;
using Microsoft.CodeAnalysis;
using DebuggerShared.Services.ErrorNotification;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Declaration
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class RemoveAllBreakpointsInClassDeclarationCommand : OzCommand<DeclarationContextData>
    {
        public override TelemetryAction GetTelemetryAction(DeclarationContextData context)
        {
            return TelemetryAction.QuickActionRemoveAllBreakpointsInClass;
        }

        protected override bool CanExecuteImpl(DeclarationContextData context)
        {
            // Non-type declarations never offer this action.
            if (!(context.Declaration is TypeDeclarationSyntax))
                return false;

            var existingBreakpointsLocations = VisualStudioServices.DteDebugger.GetBreakpointsLocations(context.DocumentFullPath);
            // True as soon as one breakpoint in the document lies inside the declaration's range.
            return existingBreakpointsLocations.ToList().Any(l => l.IsInside(context.Declaration.GetCodeRange()));
        }

        protected override void ExecuteImpl(DeclarationContextData context)
        {
            // Each breakpoint is paired with its line and column as a DebuggerPosition, so the
            // range test can reuse IsInside.
            var existingBreakpoints = VisualStudioServices.DteDebugger.Breakpoints.Cast<Breakpoint3>()
                .Select(bp => new { bp, breakpointPos = new DebuggerPosition(bp.FileLine, bp.FileColumn) });


            // The file match is an exact string comparison against the document's full path.
            var breakPointsInFile = existingBreakpoints.Where(a => ((a.bp.File == context.DocumentFullPath) && (a.breakpointPos.IsInside(context.Declaration.GetCodeRange()))));

            foreach (var bp in breakPointsInFile.Select(bp => bp.bp))
            {
                bp.Delete();
            }
        }
    }
}
