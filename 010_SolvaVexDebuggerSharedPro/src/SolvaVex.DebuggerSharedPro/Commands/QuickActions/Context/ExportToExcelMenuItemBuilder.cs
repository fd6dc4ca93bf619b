/*
 * Provides the "Export To Excel" context action for a collection value. The builder supplies the
 * icon and header. The command first checks that the expression can be evaluated later, that the
 * value is not marked fake, and that it is a non-null collection with more than one data member.
 * It then takes the current semantic position from the debug controller and hands the value to an
 * ObjectExporter built for that position.
 */
using System.ComponentModel.Composition;
using DebuggerShared;
using DebuggerShared.Commands.Context;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using Microsoft.CodeAnalysis;
using SolvaVex.DebuggerSharedPro.Commands.Export;
using SafeDebuggerShared.Services.Telemetries;
using SafeDebuggerShared.Visualizer.Controller;
using static DebuggerShared.Extension_Methods.IDataValueExtensions;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ExportToExcelMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        [ImportingConstructor]
        public ExportToExcelMenuItemBuilder(ExportToExcelCommand command) : base(command)
        {
        }

        protected override string GetIcon(ExpressionTextAndValue context) => "ic_excel";

        protected override RichText GetHeader(ExpressionTextAndValue context)
            => "Export To Excel";
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ExportToExcelCommand : ContextCommand
    {
        [Import]
        public DebugController DebugController { get; set; }

        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context) => TelemetryAction.ExportToExcel;

        /// <summary>
        /// The checks run from cheapest to strictest: evaluability, then fakeness, then the value's
        /// shape.
        /// </summary>
        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            // The cast gives null for values that are not DebugValue, and the fake check is then
            // skipped.
            var dataValue = context.Value as DebugValue;

            if (!CanEvaluateExpressionInTheFuture(context))
            {
                return false;
            }

            if (dataValue != null && dataValue.IsFake)
            {
                return false;
            }

            // More than one member is required, so a collection with 0 or 1 members is not offered
            // for export.
            return !context.Value.IsNull && context.Value.IsCollection() && context.Value.DataMembers.Count > 1;
        }

        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            // Parse data is fetched again at execution time, because the position may have changed
            // since the menu was built.
            var semanticPosition = DebugController.GetUpdatedParseData()?.SemanticPosition;

            // A null position here, such as after the debuggee resumes, means the export is
            // dropped with only a warning.
            if (semanticPosition is null)
            {
                Infrastructure.Common.Services.Logger.SolvaVex.Warn("Failed to get updated semantic position, could be if debugee stop running");
                return;
            }

            // A new exporter is built for each export and bound to the position just fetched.
            var objectExporter = new ObjectExporter(semanticPosition);
            objectExporter.ExportToExcel(context.Value);
        }
    }
}
