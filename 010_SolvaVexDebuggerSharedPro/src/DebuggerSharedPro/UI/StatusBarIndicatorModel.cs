/*
 * Shared counter of pending trace messages, exported both as itself and as
 * IVisibleTraceMessageCounter. Every assignment to PendingMessageCount raises
 * PendingMessageCountChanged, even when the value is unchanged.
 */
namespace SolvaVex.DebuggerSharedPro.UI
{
    using System;
    using System.ComponentModel.Composition;

    [Export(typeof(StatusBarIndicatorModel))]
    [Export(typeof(IVisibleTraceMessageCounter))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class StatusBarIndicatorModel:IVisibleTraceMessageCounter
    {
        /// <summary>
        /// Starts with an empty handler so the setter can invoke the event without a null check.
        /// </summary>
        public event EventHandler<EventArgs> PendingMessageCountChanged = new EventHandler<EventArgs>((a,b) => {});

        private int _pendingMessageCount;

        [ImportingConstructor]
        public StatusBarIndicatorModel()
        {
        }

        public int PendingMessageCount
        {
            get { return _pendingMessageCount; }
            set
            {
                _pendingMessageCount = value;
                PendingMessageCountChanged(this,EventArgs.Empty);
            }
        }
    }
}
