using System;

namespace SolvaVex.Infrastructure.ExtensionMethods
{
    public static class EventHandlerExtensions
    {
        /// <summary>Raises the event for the sender, when anyone listens.</summary>
        public static void Raise(this EventHandler handler, object sender)
        {
            handler?.Invoke(sender, EventArgs.Empty);
        }
    }
}
