using System.Windows;
using System.Windows.Controls;

namespace SolvaVex.DebuggerSharedPro.Search
{
    /// <summary>
    /// The watch tree's search box: the text to search, and which of the results (1 to <see cref="TotalResults"/>)
    /// is shown; the previous/next buttons step through the results, going round at either end.
    /// </summary>
    public class IntelliSearchBox : TextBox
    {
        public static readonly DependencyProperty SearchIndexProperty = DependencyProperty.Register(
            "SearchIndex", typeof(int), typeof(IntelliSearchBox), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty TotalResultsProperty = DependencyProperty.Register(
            "TotalResults", typeof(int), typeof(IntelliSearchBox), new PropertyMetadata(0));

        public int SearchIndex
        {
            get { return (int)GetValue(SearchIndexProperty); }
            set { SetValue(SearchIndexProperty, value); }
        }

        public int TotalResults
        {
            get { return (int)GetValue(TotalResultsProperty); }
            set { SetValue(TotalResultsProperty, value); }
        }

        public void IncreaseSearchIndex()
        {
            if (TotalResults > 0)
                SearchIndex = SearchIndex >= TotalResults ? 1 : SearchIndex + 1;
        }

        public void DecreaseSearchIndex()
        {
            if (TotalResults > 0)
                SearchIndex = SearchIndex <= 1 ? TotalResults : SearchIndex - 1;
        }
    }
}
