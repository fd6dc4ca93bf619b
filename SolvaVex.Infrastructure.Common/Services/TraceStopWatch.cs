using System;
using System.Diagnostics;

namespace SolvaVex.Infrastructure.Common.Services
{
    /// <summary>Times a <c>using</c> block and writes how long it took to SolvaVex's log.</summary>
    public sealed class TraceStopWatch : IDisposable
    {
        private readonly string _operationName;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public TraceStopWatch(string operationName)
        {
            _operationName = operationName;
        }

        public void Dispose()
        {
            _stopwatch.Stop();
            Logger.SolvaVex.Debug($"{_operationName} took {_stopwatch.ElapsedMilliseconds} ms");
        }
    }
}
