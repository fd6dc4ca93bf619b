/*
 * Sends every string written through System.Diagnostics tracing, with or without a line ending, to
 * Logger.SolvaVex as an Info entry.
 */
using System.Diagnostics;
using SolvaVex.Infrastructure.Common.Services;

namespace Visualizer2010
{
    internal class SolvaVexTraceListener : TraceListener
    {
        public override void Write(string message)
        {
            Logger.SolvaVex.Info(message);
        }

        public override void WriteLine(string message)
        {
            Logger.SolvaVex.Info(message);
        }
    }
}
