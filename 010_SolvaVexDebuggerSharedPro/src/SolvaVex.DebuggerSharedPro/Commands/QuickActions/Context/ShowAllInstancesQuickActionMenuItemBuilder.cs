/*
 * Provides the "Show all instances" quick action for the type under the caret. The builder shows a
 * header with the type name in the theme's emphasis color, highlights the expression under the
 * caret, and ranks the item highest. The command is enabled only when the debugger can evaluate
 * expressions now, a type symbol is present, and the service accepts that type. On execution it
 * passes the type's display name to the service.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Media;
using DebuggerShared;
using DebuggerShared.Commands.QuickActions.Context;
using DebuggerShared.ContextActions;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.DumpHeapVisualizer;
using SafeDebuggerShared.Services.Telemetries;
using SafeDebuggerShared.Visualizer.Controller;
using ISymbol = Microsoft.CodeAnalysis.ISymbol;
using SymbolDisplayFormat = Microsoft.CodeAnalysis.SymbolDisplayFormat;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ShowAllInstancesQuickActionMenuItemBuilder : global::DebuggerShared.Commands.Menus.OzCommandMenuItemBuilder<CaretContextData>
    {
        private readonly SingleSpanHighlightCodeBehaviorFactory _behaviorFactory;

        [ImportingConstructor]
        public ShowAllInstancesQuickActionMenuItemBuilder(
            ShowAllInstancesQuickActionCommand command,
            SingleSpanHighlightCodeBehaviorFactory behaviorFactory) : base(command)
        {
            try
            {
                _behaviorFactory = behaviorFactory;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        protected override string GetIcon(CaretContextData context) => "ShowAllInstances";

        /// <summary>
        /// The header names the type in the minimally qualified format. Value types are worded
        /// "boxed instances" because only boxed copies of a value type live on the heap as objects.
        /// </summary>
        protected override RichText GetHeader(CaretContextData context)
        {
            var fullname = context.SymbolTypeUnderCaret.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);

            var header = context.SymbolTypeUnderCaret.IsValueType
                ? "Show all boxed _instances of "
                : "Show all _instances of ";

            // The emphasis brush is looked up in Application.Current resources, so this needs a
            // running WPF application that defines that key.
            return new RichText(
                new RichTextFragment(header),
                new RichTextFragment(fullname, (Brush)Application.Current.Resources[ThemeResourcesText.QuickActionEmphasisColorBrushKey]));
        }

        /// <summary>
        /// The behavior highlights the span of the expression under the caret, not the type symbol.
        /// </summary>
        protected override ISolvaVexBehaviour GetBehavior(CaretContextData context)
            => _behaviorFactory.Create(context.ExpressionUnderCaret);

        /// <summary>
        /// Highest priority places this item above the other quick actions in the menu.
        /// </summary>
        protected override global::DebuggerShared.Commands.Menus.MenuItemPriority GetPriority(CaretContextData context)
            => global::DebuggerShared.Commands.Menus.MenuItemPriority.Highest;
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ShowAllInstancesQuickActionCommand : global::DebuggerShared.Commands.OzCommand<CaretContextData>
    {
        private readonly DebugController _debugController;
        private readonly ShowAllInstancesService _service;

        [ImportingConstructor]
        public ShowAllInstancesQuickActionCommand(
            DebugController debugController,
            ShowAllInstancesService service)
        {
            try
            {
                _debugController = debugController;
                _service = service;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public override TelemetryAction GetTelemetryAction(CaretContextData context) => TelemetryAction.ShowAllInstans;

        /// <summary>
        /// The &amp;&amp; chain stops early, so the service is asked about the type only after
        /// evaluation is possible and the symbol is known to be non-null.
        /// </summary>
        protected override bool CanExecuteImpl(CaretContextData context) =>
            _debugController.CanEvaluateExpressionsNow() && context.SymbolTypeUnderCaret != null && _service.CanShowAllInstances(context.SymbolTypeUnderCaret);

        /// <summary>
        /// The service gets the name in CSharpErrorMessageFormat, which differs from the header's
        /// minimally qualified form. The second argument is passed as null.
        /// </summary>
        protected override void ExecuteImpl(CaretContextData context)
        {
            _service.Show(context.SymbolTypeUnderCaret.ToDisplayString(SymbolDisplayFormat.CSharpErrorMessageFormat), null);
        }
    }
}
