using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using Microsoft.VisualStudio.Text.Editor;

namespace Visualizer2010.Margin
{
    /// <summary>
    /// The quick-actions margin left of the line numbers: each glyph of its <see cref="QuickActionsViewModel"/> stands at
    /// the top of its line (its <c>Top</c>), shows its icon name, opens the item's menu (its <c>MenuItems</c>, while
    /// <c>IsSubmenuOpen</c>) and hides while <c>IsHidden</c>.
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

            // The glyph is a menu's only item: a click (or the quick actions command) opens the item's quick actions.
            var glyph = new FrameworkElementFactory(typeof(MenuItem));
            glyph.SetBinding(HeaderedItemsControl.HeaderProperty, new Binding(nameof(MarginItemViewModel.IconUri)));
            glyph.SetBinding(ToolTipProperty, new Binding(nameof(MarginItemViewModel.IconUri)));
            glyph.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(ContextActionsViewModel.MenuItems)) { Converter = new MenuControlsConverter() });
            glyph.SetBinding(MenuItem.IsSubmenuOpenProperty, new Binding(nameof(ContextActionsViewModel.IsSubmenuOpen)) { Mode = BindingMode.TwoWay });
            var menu = new FrameworkElementFactory(typeof(Menu));
            menu.SetValue(WidthProperty, 16d);
            menu.AppendChild(glyph);

            var glyphs = new ItemsControl
            {
                ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Canvas))),
                ItemContainerStyle = itemStyle,
                ItemTemplate = new DataTemplate { VisualTree = menu }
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

        // A margin item's menu item view models as the menu's controls.
        private sealed class MenuControlsConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
                ((IEnumerable<MenuItemViewModel>)value).Select(item => item.CreateControl(16, 16)).ToList();

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }
    }
}
