/*
 * Adds a breakpoint at the start of every method body and property accessor body declared directly
 * in a type, and offers this only while at least one of those spots has no breakpoint.
 * GetMethodAndPropertyBlockLocations turns the type's member list into block start positions. Both
 * CanExecuteImpl, to compare against the document's existing breakpoints, and ExecuteImpl, to
 * create breakpoints, use it. Members of nested types are not included, since only the type's
 * direct child nodes are read. The shared part holds no state, so each call re-reads the syntax
 * tree and the debugger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Commands;
using DebuggerShared.ContextActions.DeclarationActions;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.ExtensionMethods;
using DebuggerShared.Services;
// using DebuggerShared.Services.Telemetries; (no source holds this namespace; the telemetry actions are SafeDebuggerShared's)
using SafeDebuggerShared.Services.Telemetries;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DebuggerShared.Services.ErrorNotification;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Declaration
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class AddBreakpointToEveryMethodDeclarationCommand : OzCommand<DeclarationContextData>
    {
        public override TelemetryAction GetTelemetryAction(DeclarationContextData context)
        {
            return TelemetryAction.QuickActionAddBreakpointsToEveryMethod;
        }




        /// <summary>
        /// Only type declarations qualify; for any other declaration the action is hidden or
        /// disabled without querying the debugger.
        /// </summary>
        protected override bool CanExecuteImpl(DeclarationContextData context)
        {
            if (!(context.Declaration is TypeDeclarationSyntax typeDeclaration))
                return false;

            var existingBreakpointsLocations = VisualStudioServices.DteDebugger.GetBreakpointsLocations(context.DocumentFullPath).ToList();
            var methodOrPropertyBlockLocations = GetMethodAndPropertyBlockLocations(typeDeclaration).ToList();

            // Enabled when the type has no bodies at all, or when at least one body start lacks a
            // breakpoint. For example, with three bodies and breakpoints on two of them, All is
            // false and the action stays available.
            return methodOrPropertyBlockLocations.IsEmpty() || !methodOrPropertyBlockLocations.All(existingBreakpointsLocations.Contains);
        }

        protected override void ExecuteImpl(DeclarationContextData context)
        {
            // The cast relies on CanExecuteImpl having already accepted only
            // TypeDeclarationSyntax.
            foreach (var position in GetMethodAndPropertyBlockLocations((TypeDeclarationSyntax)context.Declaration))
            {
                // Positions flagged IsEmpty are skipped; each other one goes to the debugger with
                // the document path.
                if (!position.IsEmpty)
                {
                    VisualStudioServices.DteDebugger.CreateBreakpointOverrideExisting(
                        context.DocumentFullPath,
                        position.Line,
                        position.Column);
                }
            }
        }

        /// <summary>
        /// Abstract, extern and expression-bodied methods yield a null Body, and auto-property
        /// accessors yield null bodies. The caller filters these nulls out.
        /// </summary>
        private static IEnumerable<SyntaxNode> GetMethodOrPropertyBlocks(MemberDeclarationSyntax d)
        {
            if (d is BaseMethodDeclarationSyntax method)
                yield return method.Body;

            // Expression-bodied properties have no accessor list, so they contribute no blocks.
            if (d is PropertyDeclarationSyntax property && property.AccessorList != null) {
                foreach (var accessor in property.AccessorList.Accessors)
                    yield return accessor.Body;
            }
        }

        /// <summary>
        /// Flattens every member's blocks, drops nulls, and maps each block to its start location,
        /// lazily.
        /// </summary>
        private static IEnumerable<DebuggerPosition> GetMethodAndPropertyBlockLocations(TypeDeclarationSyntax d)
        {
            return d.ChildNodes()
                    .OfType<MemberDeclarationSyntax>()
                    .SelectMany(GetMethodOrPropertyBlocks)
                    .WhereNotNull()
                    .Select(n =>n.GetStartLocation());
        }
    }
}
