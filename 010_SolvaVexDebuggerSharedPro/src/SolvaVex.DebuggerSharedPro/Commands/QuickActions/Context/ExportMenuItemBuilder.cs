/*
 * Provides an "Export" menu item for a watched expression value, backed by a nested command that
 * builds the export window. The command is enabled only for values that can still be evaluated
 * later and are not fake debug values. The value also must not be null, a string, a primitive, a
 * decimal or an enum. Executing the command creates the export view and binds a view model that
 * holds the value, the theming manager, a close callback and the semantic position from freshly
 * parsed debugger data.
 */
using Microsoft.CodeAnalysis;
using System;
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared;
using DebuggerShared.Commands;
using DebuggerShared.Commands.Context;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extensions;
using DebuggerShared.ParseResults;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.Watches;
using SolvaVex.DebuggerSharedPro.Commands.Export;
using SolvaVex.DebuggerSharedPro.Fixes;
using SafeDebuggerShared.Services.Telemetries;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Context
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExportMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        [ImportingConstructor]
        public ExportMenuItemBuilder(ExportDefaultCommand exportDefaultCommand) : base(exportDefaultCommand)
        {            
        }

        protected override string GetIcon(ExpressionTextAndValue context)
        {
            return "WatchMenu_ExportIcon";
        }

        protected override RichText GetHeader(ExpressionTextAndValue context)
        {
            return "Export";
        }

        [Export]
        [PartCreationPolicy(CreationPolicy.Shared)]
        public class ExportDefaultCommand : ContextCommand
        {
            private readonly IThemingManager _themingManager;
            /// <summary>
            /// MEF fills this property by injection after the constructor runs, so it is available
            /// in ExecuteImpl but not inside the constructor.
            /// </summary>
            [Import]
            public DebugController DebugController { get; set; }

            protected override bool CanExecuteImpl(ExpressionTextAndValue parameter)
            {
                // The as cast leaves null for values that are not a DebugValue, and ?. with ==
                // true treats that null as not fake, so other kinds of value get past the fake
                // check.
                var debugValue = parameter.Value as DebugValue;
             
                if (!CanEvaluateExpressionInTheFuture(parameter)) return false;

                if (debugValue?.IsFake == true) return false;

                // Only composite values qualify: an int or string value disables the command,
                // while a non-null list enables it.
                return !parameter.Value.IsStringOrPrimitiveOrDecimalOrEnum() && !parameter.Value.IsNull;
            }

            [ImportingConstructor]
            public ExportDefaultCommand(IThemingManager themingManager)
            {
                try
                {
                    _themingManager = themingManager;
                }
                catch (Exception ex)
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
                }
            }
            protected override void ExecuteImpl(ExpressionTextAndValue parameter)
            {
                var exportObjectWindow = new ExportObjectView();
                // The close callback captures the window instance, so the view model can close the
                // view it is bound to.
                exportObjectWindow.DataContext = new ExportObjectViewModel(
                    parameter.Value, _themingManager, () => exportObjectWindow.Close(),
                    DebugController.GetUpdatedParseData().SemanticPosition);
            }

            public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
            {
                return TelemetryAction.Export;
            }
        }
    }
}
