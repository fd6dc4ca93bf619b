/*
 * A startable service that, only when a managed debugger is attached to this process, creates an
 * EventListener. For each event source the listener sees, it prints the source to the console. For
 * the source named "System.Threading.Tasks.TplEventSource", it uses reflection to set
 * EventSource's private m_eventSourceEnabled field to false.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Reflection;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.DebuggerSharedPro.Services
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TplEventSourceDisabler : IStartable
    {
        /// <summary>
        /// Holds the listener for the lifetime of this shared part; it stays null when no debugger
        /// was attached at Start.
        /// </summary>
        private TplEventSourceEventListener _listener;
        public bool CanWaitForIdle => true;

        /// <summary>
        /// Checks the debugger only once, at start; attaching a debugger later does not create the
        /// listener.
        /// </summary>
        public void Start()
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                _listener = new TplEventSourceEventListener();
            }
        }

        class TplEventSourceEventListener : EventListener
        {
            /// <summary>
            /// The base implementation is called first, then the name is matched exactly.
            /// </summary>
            protected override void OnEventSourceCreated(EventSource eventSource)
            {
                Console.WriteLine(eventSource);
                base.OnEventSourceCreated(eventSource);
                if (eventSource.Name == "System.Threading.Tasks.TplEventSource")
                {
                    try
                    {
                        // Reaches a non-public field by name, so a runtime without this field
                        // throws. The empty catch lets that case pass and leaves the source as it
                        // was.
                        typeof(System.Diagnostics.Tracing.EventSource).GetTypeInfo().GetDeclaredField("m_eventSourceEnabled").SetValue(eventSource, false);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            /// <summary>
            /// Events are not handled; the listener exists only for the source-created callback.
            /// </summary>
            protected override void OnEventWritten(EventWrittenEventArgs eventData)
            {
            }
        }
    }
}
