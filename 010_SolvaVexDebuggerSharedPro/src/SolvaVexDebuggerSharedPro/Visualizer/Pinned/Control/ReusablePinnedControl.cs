using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Pinned.Control
{
    /// <summary>
    /// The frame of a data tip's values, as a pinned value's control has it: a column of action buttons at its left and
    /// the values (its <see cref="Content"/>, a watch control) beside them. A data tip window reuses it, and takes the
    /// buttons' column into account when it is resized from its sides.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class ReusablePinnedControl : Grid
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            nameof(Content), typeof(UIElement), typeof(ReusablePinnedControl), new PropertyMetadata(null, OnContentChanged));

        private readonly ContentPresenter _contentPresenter = new ContentPresenter();

        public ReusablePinnedControl()
        {
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ActionButtons = new StackPanel { Orientation = Orientation.Vertical, VerticalAlignment = VerticalAlignment.Top };
            SetColumn(ActionButtons, 0);
            SetColumn(_contentPresenter, 1);
            Children.Add(ActionButtons);
            Children.Add(_contentPresenter);
        }

        /// <summary>The column of action buttons at the left of the values.</summary>
        public StackPanel ActionButtons { get; }

        /// <summary>The width the action buttons take at the left of the values.</summary>
        public double ActionButtonContainerWidth => ActionButtons.ActualWidth;

        /// <summary>The values shown beside the action buttons.</summary>
        public UIElement Content
        {
            get { return (UIElement)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ReusablePinnedControl)d)._contentPresenter.Content = e.NewValue;
        }
    }
}
