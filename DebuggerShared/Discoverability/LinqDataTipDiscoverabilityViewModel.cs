using System;
using System.Windows.Media;
using DebuggerShared.Themes;

namespace DebuggerShared.Discoverability
{
    /// <summary>The hint beside a LINQ part's data tip: what the data tip shows and how to go on from it.</summary>
    public class LinqDataTipDiscoverabilityViewModel : DiscoverabilityViewModelBase
    {
        public const string ViewName = "LinqDataTip";

        public LinqDataTipDiscoverabilityViewModel(Action close, IThemingManager themingManager) : base(ViewName, close)
        {
            // The LINQ operator's name in the hint is painted as the editor paints keywords.
            Color? keyword = themingManager?.GetVisualStudioItemForeground("Keyword");
            OperatorForeground = keyword.HasValue ? new SolidColorBrush(keyword.Value) : Brushes.RoyalBlue;
        }

        public Brush OperatorForeground { get; }

        public override string Title => "LINQ";

        public override string Text =>
            "The data tip shows the items this operator consumed and produced. Use the arrow keys or the mouse wheel over the operator to move between the items, and select an item to follow it through the query.";
    }
}
