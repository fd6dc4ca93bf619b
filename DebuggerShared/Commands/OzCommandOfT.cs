using System;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Factory;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands
{
    /// <summary>
    /// A command on a context of type <typeparamref name="T"/>: it runs only when <see cref="CanExecuteImpl"/> allows it,
    /// reports its telemetry action, and logs what it throws instead of bringing Visual Studio down.
    /// </summary>
    public abstract class OzCommand<T> : OzCommand
    {
        public abstract TelemetryAction GetTelemetryAction(T context);

        protected abstract bool CanExecuteImpl(T context);

        protected abstract void ExecuteImpl(T context);

        public override bool CanExecute(object parameter)
        {
            if (!(parameter is T context))
            {
                return false;
            }
            try
            {
                return CanExecuteImpl(context);
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogException(e);
                return false;
            }
        }

        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
            {
                return;
            }
            var context = (T)parameter;
            try
            {
                CompositeTelemetryService.Instance.TrackAction(GetTelemetryAction(context), (context as ContextData)?.SolvaVexContext ?? SolvaVexContext.None);
                ExecuteImpl(context);
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogException(e);
            }
        }
    }
}
