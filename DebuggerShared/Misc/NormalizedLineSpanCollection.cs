using System.Collections.Generic;
using Microsoft.VisualStudio.Text;

namespace DebuggerShared.Misc
{
    /// <summary>Ranges of line numbers (a span's start is the first line, its length the count of lines), sorted and merged.</summary>
    public class NormalizedLineSpanCollection : NormalizedSpanCollection
    {
        public NormalizedLineSpanCollection(Span lines)
            : base(lines)
        {
        }

        public NormalizedLineSpanCollection(IEnumerable<Span> lines)
            : base(lines)
        {
        }
    }
}
