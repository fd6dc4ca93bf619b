/*
 * Adds a "Go to definition" entry to watch context menus that navigates from a displayed property
 * value to the property's declaration in source. GoToDefinitionMenuItemBuilder supplies the icon
 * key and header, and leaves enabling and running to GoToMemberDefinitionContextCommand. That
 * command resolves the value to a Roslyn symbol through SymbolFinder to decide whether it is
 * enabled. It then asks INavigationEngine to open the member, given its containing type name and
 * its member name.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared;
using DebuggerShared.Abstractions;
using DebuggerShared.Commands.Context;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Shared.Extensions;
using SolvaVex.DebuggerSharedPro.Package;
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GoToDefinitionMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        [ImportingConstructor]
        public GoToDefinitionMenuItemBuilder(GoToMemberDefinitionContextCommand command) : base(command)
        {
        }

        protected override string GetIcon(ExpressionTextAndValue context)
        {
            return "WatchMenu_GoToDefinition";
        }

        protected override RichText GetHeader(ExpressionTextAndValue context)
        {
            return MenuItemBuilder.MakeHeader("Go to definition");
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GoToMemberDefinitionContextCommand : ContextCommand
    {
        private readonly INavigationEngine _navigationEngine;
        private readonly SymbolFinder _symbolFinder;

        /// <summary>
        /// Both services come from MEF. Any exception while assigning them is logged without
        /// showing an error UI.
        /// </summary>
        [ImportingConstructor]
        public GoToMemberDefinitionContextCommand(INavigationEngine navigationEngine, SymbolFinder symbolFinder)
        {
            try
            {
                _navigationEngine = navigationEngine;
                _symbolFinder = symbolFinder;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Error);
            }
        }

        protected override bool CanExecuteImpl(ExpressionTextAndValue etv)
        {
            var debugValue = (DebugValue) etv.Value;
            // A missing value disables the command.
            if (debugValue == null)
            {
                return false;
            }
            // Special nodes, such as the enumerable view, are not real members, so any MemberType
            // other than None disables the command.
            if (debugValue.MemberType != SpecialNodeType.None)
            {
                return false;
            }
            if (DebuggerNameAndValueStringParser.IsCollectionIndex(debugValue.DisplayName))
            {
                // this means it come from a dictionary
                return false;
            }
            // Only properties are handled. GetProperty casts the found symbol with as, so a symbol
            // that is not an IPropertySymbol comes back null and disables the command.
            var property = GetProperty(debugValue);
            if (property == null)
            {
                return false;
            }

            // if it's null, we didn't succeed, or he doesn't have code. either way, no need to enable the command
            return property.Locations.Any(l => !l.IsInMetadata);
        }

        /// <summary>
        /// Looks up the Roslyn symbol that matches the debug value and keeps it only when it is a
        /// property.
        /// </summary>
        private IPropertySymbol GetProperty(DebugValue debugValue)
        {
            return _symbolFinder.FindSymbolByDataValue(debugValue) as IPropertySymbol;
        }

        protected override void ExecuteImpl(ExpressionTextAndValue etv)
        {
            GoToMemberDefinition(etv);
        }

        private void GoToMemberDefinition(ExpressionTextAndValue etv)
        {
            var value = (DebugValue) etv.Value;
            // Navigation locates the member by the parent value's determining type, rendered in
            // Visual Studio's class library display format, together with the value's display name
            // as the member name.
            var containingType = value.Parent.GetDeterminingType().ToDisplayStringInVSClassLibraryFormat();
            _navigationEngine.GoToMemberDefinition(containingType, value.DisplayName);
        }

        public override SafeDebuggerShared.Services.Telemetries.TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
        {
            return SafeDebuggerShared.Services.Telemetries.TelemetryAction.GoToDefinition;
        }
    }
}
