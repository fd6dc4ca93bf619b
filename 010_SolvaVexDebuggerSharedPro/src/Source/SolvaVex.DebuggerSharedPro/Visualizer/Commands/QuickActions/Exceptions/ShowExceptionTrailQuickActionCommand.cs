/*
 * Offers a quick action that opens the exception visualizer for the exception the debugger is
 * currently stopped on. The exception is not read when the menu opens. It is cached in
 * _exceptionInScope each time the debugger mode changes and expressions can be evaluated. When a
 * new exception is found, WPF is asked to re-run CanExecute checks. CanExecuteImpl then requires
 * break mode and a cached exception, and ExecuteImpl passes that cached exception to the
 * visualizer engine. The subscription to DebuggerModeChanged is made once in the constructor, and
 * the part is shared.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Commands;
using DebuggerShared.Services;
using DebuggerShared.Services.Telemetries;
using DebuggerShared.Visualizer.Controller;
using DebuggerShared.Services.ExceptionInterceptor;

using SafeDebuggerShared.Services.Telemetries;
using SafeDebuggerShared.Visualizer.Controller;

using SolvaVex.DebuggerSharedPro.ContextActions.Exceptions;
using SolvaVex.DebuggerSharedPro.Visualizer.Exceptions;

using DebuggerShared.Services.APIsInterceptor;
using DebuggerShared.Services.ErrorNotification;

using EnvDTE;
using System.Windows.Input;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Exceptions
{
    
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShowExceptionTrailQuickActionCommand : OzCommand<ExceptionContextData>
    {
        
        /// <summary>
        /// Cached current exception; null means none was found on the last evaluable mode change.
        /// </summary>
        private global::DebuggerShared.Services.Exceptions.ISolvaVexExceptionDetails _exceptionInScope;
        private readonly DebugController _debugController;
        private readonly ExceptionsVisualizerEngine _exceptionsVisualizerEngine;
        private readonly IExceptionInterceptor _exceptionInterceptor;

        [ImportingConstructor]
        public ShowExceptionTrailQuickActionCommand(DebugController debugController, ExceptionsVisualizerEngine exceptionsVisualizerEngine, ExceptionInterceptorFactory exceptionInterceptorFactory)
        {
            try
            {
                _debugController = debugController;
                _exceptionsVisualizerEngine = exceptionsVisualizerEngine;
                // The interceptor comes from the factory's shared instance rather than being built
                // here.
                _exceptionInterceptor = exceptionInterceptorFactory.GetOrCreate();

                _exceptionInScope = null;

               
                // Subscribes for the lifetime of this shared part; nothing here unsubscribes.
                VisualStudioEvents.DebuggerModeChanged += OnDebuggerModeChanged;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        private void OnDebuggerModeChanged(object sender, global::DebuggerShared.Services.EventArgs.DebugModeChangedEventArgs debugModeChangedEventArgs)
        {
            // When expressions cannot be evaluated, the previous cached exception is left
            // unchanged.
            if (!_debugController.CanEvaluateExpressionsNow())
            {
                return;
            }

            // Cleared first, so a failure in GetCurrentException does not leave the old exception
            // cached.
            _exceptionInScope = null;
            _exceptionInScope = _exceptionInterceptor.GetCurrentException();
            if (_exceptionInScope != null)
            {
                // Only a found exception triggers a requery, so enabled commands re-evaluate
                // CanExecuteImpl and the menu item can appear.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public override TelemetryAction GetTelemetryAction(ExceptionContextData context)
        {
            return TelemetryAction.ShowExceptionTrail;
        }

        protected override bool CanExecuteImpl(ExceptionContextData context)
        {
            // Both conditions are needed: a cached exception alone does not qualify outside break
            // mode.
            return context.DebugMode == dbgDebugMode.dbgBreakMode && _exceptionInScope != null;
        }

        protected override void ExecuteImpl(ExceptionContextData context)
        {
            // Shows the cached exception, not one read at this moment.
            _exceptionsVisualizerEngine.Show(_exceptionInScope);
        }
    }
}
