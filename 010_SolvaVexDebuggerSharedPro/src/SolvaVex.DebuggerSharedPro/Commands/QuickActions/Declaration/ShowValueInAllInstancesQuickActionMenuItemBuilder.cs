/*
 * Offers a declaration quick action that shows the values of one declared name across all
 * instances of its containing type. The builder supplies only the icon, header and priority, and
 * it hands everything else to the paired command. That command is enabled when evaluation is
 * possible now, the declaration has a containing type, and the service accepts that type.
 * Execution passes the containing type's fully qualified name together with the declared name to
 * ShowAllInstancesService.
 */
using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions.DeclarationActions;
using DebuggerShared.Visualizer.ContextActions;
using SolvaVex.DebuggerSharedPro.Visualizer.DumpHeapVisualizer;
using DebuggerShared.Roslyn;
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Services.ErrorNotification;
using SafeDebuggerShared.Services.Telemetries;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Declaration
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShowValueInAllInstancesDeclarationMenuItemBuilder : OzCommandMenuItemBuilder<DeclarationContextData>
    {
        [ImportingConstructor]
        public ShowValueInAllInstancesDeclarationMenuItemBuilder(ShowValueInAllInstancesDeclarationCommand command) :
            base(command)
        {
        }

        protected override string GetIcon(DeclarationContextData context)
        {
            return "QuickActions_ShowValueInAllInstances";
        }

        protected override RichText GetHeader(DeclarationContextData context)
        {
            // The declared name fills {0}, so for a field named total the header shows the values
            // of total in all instances.
            return MakeHeader("Show _values of {0} in all instances", false, context.Name);
        }

        protected override MenuItemPriority GetPriority(DeclarationContextData context)
        {
            return MenuItemPriority.DebuggerSharedNavigation;
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShowValueInAllInstancesDeclarationCommand : OzCommand<DeclarationContextData>
    {
        private readonly DebugController _debugController;
        private readonly ShowAllInstancesService _service;

        [ImportingConstructor]
        public ShowValueInAllInstancesDeclarationCommand(DebugController debugController, ShowAllInstancesService service)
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
            return TelemetryAction.ShowValueOfFieldColumnInAllInstances;
        }


        /// <summary>
        /// The null test comes before CanShowAllInstances, so the service is never handed a missing
        /// containing type.
        /// </summary>
        protected override bool CanExecuteImpl(DeclarationContextData context) =>
            _debugController.CanEvaluateExpressionsNow() && context.ContainingType != null && _service.CanShowAllInstances(context.ContainingType);

        protected override void ExecuteImpl(DeclarationContextData context)
        {
            // ShowAllInstancesDeclarationCommand passes null here, but this command supplies the
            // declared name, so the service targets that name's values.
            _service.Show(context.ContainingType.GetFullyQualifiedName(), context.Name);
        }
    }
}
