using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DebuggerShared.Visualizer.ContextActions;
using Microsoft.VisualStudio.Text.Editor;

namespace Visualizer2010.Margin
{
    /// <summary>
    /// The quick-actions margin left of the line numbers: each glyph of its <see cref="QuickActionsViewModel"/> stands at
    /// the top of its line (its <c>Top</c>), shows its icon name and hides while <c>IsHidden</c>.
    /// </summary>
    public class QuickActionMargin : Canvas, IWpfTextViewMargin
    {
        private const string MarginName = "QuickActionMargin";

        public QuickActionMargin()
        {
            DataContext = new QuickActionsViewModel();
            ClipToBounds = true;

            var itemStyle = new Style(typeof(ContentPresenter));
            itemStyle.Setters.Add(new Setter(TopProperty, new Binding(nameof(MarginItemViewModel.Top))));
            var hidden = new DataTrigger { Binding = new Binding(nameof(MarginItemViewModel.IsHidden)), Value = true };
            hidden.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed));
            itemStyle.Triggers.Add(hidden);

            var glyph = new FrameworkElementFactory(typeof(TextBlock));
            glyph.SetBinding(TextBlock.TextProperty, new Binding(nameof(MarginItemViewModel.IconUri)));
            glyph.SetBinding(ToolTipProperty, new Binding(nameof(MarginItemViewModel.IconUri)));
            glyph.SetValue(WidthProperty, 16d);

            var glyphs = new ItemsControl
            {
                ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Canvas))),
                ItemContainerStyle = itemStyle,
                ItemTemplate = new DataTemplate { VisualTree = glyph }
            };
            glyphs.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(QuickActionsViewModel.MarginItems)));
            Children.Add(glyphs);
        }

        public FrameworkElement VisualElement => this;

        public double MarginSize => ActualWidth;

        public bool Enabled => Width > 0;

        public ITextViewMargin GetTextViewMargin(string marginName) => marginName == MarginName ? this : null;

        public void Dispose()
        {
            ((QuickActionsViewModel)DataContext).MarginItems.Clear();
        }
    }
}
