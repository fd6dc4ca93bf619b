using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using DebuggerShared.Commands.Menus;
using DebuggerShared.QuickActions;
using DebuggerShared.Visualizer.ContextActions;
using Microsoft.VisualStudio.Text.Editor;

namespace Visualizer2010.Margin
{
    /// <summary>
    /// The quick-actions margin left of the line numbers: each glyph of its <see cref="QuickActionsViewModel"/> stands at
    /// the top of its line (its <c>Top</c>), shows its icon name, opens the item's menu (its <c>MenuItems</c>, while
    /// <c>IsSubmenuOpen</c>) and hides while <c>IsHidden</c>. A glyph draws the guide line to the breakpoint or tracepoint
    /// editor it opened (its <c>LineConnectorViewModel</c>) while a line updater shows it; when the code view's layout
    /// changes, each glyph's place on the screen is recorded and the line updaters place their lines again.
    /// </summary>
    public class QuickActionMargin : Canvas, IWpfTextViewMargin
    {
        private const string MarginName = "QuickActionMargin";

        private readonly IWpfTextView _textView;
        private readonly IEnumerable<ILineUpdater> _lineUpdaters;
        private readonly ItemsControl _glyphs;

        public QuickActionMargin(IWpfTextView textView, IEnumerable<ILineUpdater> lineUpdaters)
        {
            _textView = textView;
            _lineUpdaters = lineUpdaters;
            DataContext = new QuickActionsViewModel();

            var itemStyle = new Style(typeof(ContentPresenter));
            itemStyle.Setters.Add(new Setter(TopProperty, new Binding(nameof(MarginItemViewModel.Top))));
            var hidden = new DataTrigger { Binding = new Binding(nameof(MarginItemViewModel.IsHidden)), Value = true };
            hidden.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed));
            itemStyle.Triggers.Add(hidden);

            // The glyph is a menu's only item: a click (or the quick actions command) opens the item's quick actions.
            var glyph = new FrameworkElementFactory(typeof(MenuItem));
            glyph.SetBinding(HeaderedItemsControl.HeaderProperty, new Binding(nameof(MarginItemViewModel.IconUri)));
            glyph.SetBinding(ToolTipProperty, new Binding(nameof(MarginItemViewModel.IconUri)));
            glyph.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(ContextActionsViewModel.MenuItems)) { Converter = new MenuControlsConverter() });
            glyph.SetBinding(MenuItem.IsSubmenuOpenProperty, new Binding(nameof(ContextActionsViewModel.IsSubmenuOpen)) { Mode = BindingMode.TwoWay });
            var menu = new FrameworkElementFactory(typeof(Menu));
            menu.SetValue(WidthProperty, 16d);
            menu.AppendChild(glyph);

            // The guide line, from the glyph to the editor window it opened; it leaves the margin.
            var line = new FrameworkElementFactory(typeof(Line));
            line.SetValue(Shape.StrokeProperty, Brushes.Gray);
            line.SetBinding(Line.X2Property, new Binding(nameof(ContextActionsViewModel.LineConnectorViewModel) + "." + nameof(LineConnectorViewModel.LineEndX)));
            line.SetBinding(Line.Y2Property, new Binding(nameof(ContextActionsViewModel.LineConnectorViewModel) + "." + nameof(LineConnectorViewModel.LineEndY)));
            var lineShown = new MultiBinding { Converter = new GuideLineVisibilityConverter(lineUpdaters) };
            lineShown.Bindings.Add(new Binding());
            lineShown.Bindings.Add(new Binding(nameof(ContextActionsViewModel.LineConnectorViewModel) + "." + nameof(LineConnectorViewModel.IsVisible)));
            line.SetBinding(VisibilityProperty, lineShown);
            var glyphAndLine = new FrameworkElementFactory(typeof(Canvas));
            glyphAndLine.AppendChild(menu);
            glyphAndLine.AppendChild(line);

            _glyphs = new ItemsControl
            {
                ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Canvas))),
                ItemContainerStyle = itemStyle,
                ItemTemplate = new DataTemplate { VisualTree = glyphAndLine }
            };
            _glyphs.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(QuickActionsViewModel.MarginItems)));
            Children.Add(_glyphs);
            _textView.LayoutChanged += OnLayoutChanged;
        }

        public FrameworkElement VisualElement => this;

        public double MarginSize => ActualWidth;

        public bool Enabled => Width > 0;

        public ITextViewMargin GetTextViewMargin(string marginName) => marginName == MarginName ? this : null;

        public void Dispose()
        {
            _textView.LayoutChanged -= OnLayoutChanged;
            ((QuickActionsViewModel)DataContext).MarginItems.Clear();
        }

        // Once the glyphs stand at their new places (after the layout), the lines follow them.
        private void OnLayoutChanged(object sender, TextViewLayoutChangedEventArgs e) =>
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(UpdateGuideLines));

        private void UpdateGuideLines()
        {
            foreach (ContextActionsViewModel item in ((QuickActionsViewModel)DataContext).MarginItems)
            {
                if (_glyphs.ItemContainerGenerator.ContainerFromItem(item) is UIElement glyph && PresentationSource.FromVisual(glyph) != null)
                {
                    item.MarginItemScreenCoordinates = glyph.PointToScreen(new Point());
                }
            }
            foreach (ILineUpdater lineUpdater in _lineUpdaters)
            {
                lineUpdater.UpdateTracepointWindowGuideLine();
            }
        }

        // A margin item's menu item view models as the menu's controls.
        private sealed class MenuControlsConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
                ((IEnumerable<MenuItemViewModel>)value).Select(item => item.CreateControl(16, 16)).ToList();

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }

        // A glyph's guide line shows while its view model says so, on the line whose breakpoint or tracepoint is being edited.
        private sealed class GuideLineVisibilityConverter : IMultiValueConverter
        {
            private readonly IEnumerable<ILineUpdater> _lineUpdaters;

            public GuideLineVisibilityConverter(IEnumerable<ILineUpdater> lineUpdaters)
            {
                _lineUpdaters = lineUpdaters;
            }

            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
                values[1] is true && _lineUpdaters.Any(updater => updater.ShouldShowLine(((ContextActionsViewModel)values[0]).MarginItem))
                    ? Visibility.Visible
                    : Visibility.Collapsed;

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }
    }
}
