using System;

namespace DebuggerShared.Discoverability
{
    /// <summary>The hint shown when a LINQ query runs on an IQueryable: its parts' values are partial.</summary>
    public class IQueryablePartialResultsViewModel : DiscoverabilityViewModelBase
    {
        public const string ViewName = "IQueryablePartialResults";

        public IQueryablePartialResultsViewModel(Action close) : base(ViewName, close)
        {
        }

        public override string Title => "IQueryable";

        public override string Text =>
            "This query runs on an IQueryable: the query provider (a database, for instance) evaluates it, so the values shown for its parts are only those the debugger could see.";
    }
}
