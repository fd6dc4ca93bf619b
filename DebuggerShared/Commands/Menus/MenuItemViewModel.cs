using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DebuggerShared.Visualizer.ContextActions;

namespace DebuggerShared.Commands.Menus
{
    /// <summary>
    /// A menu item as its builder made it for a context; <see cref="CreateControl"/> turns it into the WPF control of a
    /// context menu.
    /// </summary>
    public class MenuItemViewModel
    {
        public static MenuItemViewModel Seperator => new MenuItemViewModel { IsSeparator = true, IsVisible = true };

        public bool IsSeparator { get; private set; }

        /// <summary>Whether the item is offered (its command can execute on the context).</summary>
        public bool IsVisible { get; set; }

        public RichText Header { get; set; }

        /// <summary>The resource key of the item's icon.</summary>
        public string Icon { get; set; }

        public MenuItemPriority Priority { get; set; }

        public ISolvaVexBehaviour Behavior { get; set; }

        public string InputGestureText { get; set; }

        public ICommand Command { get; set; }

        public object CommandParameter { get; set; }

        public bool IsChecked { get; set; }

        public IReadOnlyList<MenuItemViewModel> Children { get; set; } = new MenuItemViewModel[0];

        public Control CreateControl(double iconWidth, double iconHeight)
        {
            if (IsSeparator)
            {
                return new Separator();
            }
            var menuItem = new MenuItem
            {
                Header = CreateHeader(),
                Command = Command,
                CommandParameter = CommandParameter,
                IsChecked = IsChecked,
                InputGestureText = InputGestureText ?? string.Empty,
                Visibility = IsVisible ? Visibility.Visible : Visibility.Collapsed,
                Icon = CreateIcon(iconWidth, iconHeight)
            };
            foreach (MenuItemViewModel child in Children.Where(c => c.IsVisible))
            {
                menuItem.Items.Add(child.CreateControl(iconWidth, iconHeight));
            }
            if (Behavior != null)
            {
                menuItem.MouseEnter += (sender, e) => Behavior.OnHighlighted();
                menuItem.MouseLeave += (sender, e) => Behavior.OnUnhighlighted();
            }
            return menuItem;
        }

        private object CreateHeader()
        {
            if (Header == null)
            {
                return null;
            }
            var textBlock = new TextBlock();
            foreach (RichTextFragment fragment in Header.Fragments)
            {
                // An AccessText keeps the underscore access keys of the header's text.
                var run = new InlineUIContainer(new AccessText { Text = fragment.Text });
                var span = new Span(run);
                if (fragment.Foreground != null)
                {
                    span.Foreground = fragment.Foreground;
                }
                if (fragment.OpenTypeFontWeight.HasValue)
                {
                    span.FontWeight = FontWeight.FromOpenTypeWeight(fragment.OpenTypeFontWeight.Value);
                }
                textBlock.Inlines.Add(span);
            }
            return textBlock;
        }

        private object CreateIcon(double width, double height)
        {
            if (string.IsNullOrEmpty(Icon) || Application.Current == null)
            {
                return null;
            }
            return Application.Current.TryFindResource(Icon) is ImageSource source
                ? new Image { Source = source, Width = width, Height = height }
                : null;
        }
    }
}
