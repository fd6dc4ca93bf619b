/*
 * Makes a WPF TextBlock whose inlines can be set through data binding. The InlineList dependency
 * property has a change callback that copies the bound collection into Inlines.
 */
namespace SolvaVex.DebuggerSharedPro.Commands.Compare {
  using System.Collections.ObjectModel;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Documents;

  public class BindableTextBlock : TextBlock {
    public static readonly DependencyProperty InlineListProperty =
      DependencyProperty.Register("InlineList", typeof(ObservableCollection<Inline>), typeof(BindableTextBlock),
      new UIPropertyMetadata(null, OnPropertyChanged));

    public ObservableCollection<Inline> InlineList {
      get { return (ObservableCollection<Inline>)GetValue(InlineListProperty); }
      set { SetValue(InlineListProperty, value); }
    }

    private static void OnPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
      var textBlock = sender as BindableTextBlock;
      var binding = e.NewValue as ObservableCollection<Inline>;

      // Only replacing the whole collection reaches this callback. Items added to the same
      // ObservableCollection later are not copied, and a null value leaves the block empty.
      if (textBlock != null) {
        textBlock.Inlines.Clear();

        if (binding != null) {
          foreach (Inline line in binding) {
            textBlock.Inlines.Add(line);
          }

        }
      }
    }
  }
}
