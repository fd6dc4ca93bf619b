using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Exceptions;

namespace SolvaVex.DebuggerSharedPro.Visualizer.TracePoints
{
    /// <summary>The call stack printed with a tracepoint message; its document is built when the user opens it.</summary>
    public class StackTraceDetails : ObservableObject
    {
        private readonly string[] _lines;
        private FlowDocument _document;

        public StackTraceDetails(string[] lines)
        {
            _lines = lines;
        }

        public IEnumerable<StackTraceElement> Lines => _lines.Select(line => new StackTraceElement(line));

        public FlowDocument Document
        {
            get => _document;
            set
            {
                _document = value;
                RaisePropertyChanged(nameof(Document));
            }
        }

        public override string ToString() => string.Join("\n", _lines);
    }
}
