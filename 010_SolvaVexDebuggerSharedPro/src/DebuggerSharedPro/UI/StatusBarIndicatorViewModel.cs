/*
 * Presents the pending trace-message count to the status-bar indicator as text and a flag, and
 * exposes the delete-all and show-messages commands. Start subscribes to the counter's change
 * event and samples it every 16 ms on the dispatcher, raising PropertyChanged for IndicatorText
 * and HasNotifications. A burst of count changes therefore causes at most one refresh per
 * interval, and that refresh carries the latest count.
 */
namespace SolvaVex.DebuggerSharedPro.UI
{
    using System;
    using System.ComponentModel.Composition;
    using System.Globalization;
    using System.Reactive.Linq;
    using global::DebuggerShared.Services.ErrorNotification;
    using global::DebuggerShared.Extension_Methods;
    using global::DebuggerShared.Services;
    using SolvaVex.DebuggerSharedPro.Commands.QuickActions.Tracepoint;
    using SolvaVex.Infrastructure.Common.Services;

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class StatusBarIndicatorViewModel : ObservableObject, IStartable
    {
        private readonly IVisibleTraceMessageCounter _model;

        [ImportingConstructor]
        public StatusBarIndicatorViewModel(
            IVisibleTraceMessageCounter model, 
            DeleteAllTracepointsCommand deleteAllTracepointsCommand,ShowTracepointMessagesCommand showTracepointMessagesCommand)
        {
            try
            {
                _model = model;
                DeleteAllTracepointsCommand = deleteAllTracepointsCommand;
                ShowTracepointMessagesCommand = showTracepointMessagesCommand;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor",e,WarnOrErrorLevel.Red);
            }
        }

        public DeleteAllTracepointsCommand DeleteAllTracepointsCommand { get; private set; }
        public ShowTracepointMessagesCommand ShowTracepointMessagesCommand { get; private set; }

        public string IndicatorText
        {
            get
            {
                // Zero is shown as no text, so the indicator looks blank. Any other count uses the
                // invariant culture, for example 42 becomes "42".
                if (_model.PendingMessageCount == 0)
                {
                    return string.Empty;
                }

                return _model.PendingMessageCount.ToString(CultureInfo.InvariantCulture);
            }
        } 

        public bool HasNotifications
        {
            get { return _model.PendingMessageCount != 0; }
        }

        public void Start()
        {
            // Sample emits only the latest event seen in each 16 ms window. If a window has no
            // events, it emits nothing, so refreshes stop while the count is idle.
            Observable.FromEventPattern<EventArgs>(
                    ev => _model.PendingMessageCountChanged += ev,
                    ev => _model.PendingMessageCountChanged -= ev)
                .Sample(TimeSpan.FromMilliseconds(16))
                .ObserveOnDispatcher()
                .Subscribe(_ =>
                {
                    RaisePropertyChanged(nameof(IndicatorText));
                    RaisePropertyChanged(nameof(HasNotifications));
                }, ErrorNotificationLogger.LogException);
        }

        public bool CanWaitForIdle => true;
    }
}
