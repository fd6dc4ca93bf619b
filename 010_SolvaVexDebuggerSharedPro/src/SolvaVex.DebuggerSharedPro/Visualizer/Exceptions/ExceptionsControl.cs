using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Exceptions
{
    /// <summary>
    /// The exceptions trail tool window's content, over an <c>ExceptionsDetailsViewModel</c>: the exceptions shown so
    /// far, and of the selected one its chain of inner exceptions, with the message and stack trace of the one chosen.
    /// The GUID is the tool window's persistence slot.
    /// </summary>
    [Guid("B67AB8FF-B494-4592-BF21-EA42BC3E5F43")]
    public class ExceptionsControl : UserControl
    {
        public ExceptionsControl()
        {
            var exceptions = new ListBox { DisplayMemberPath = "TopMostExceptionName", MinWidth = 180 };
            exceptions.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("ExceptionsToolWindowViewModels"));
            exceptions.SetBinding(Selector.SelectedItemProperty, new Binding("SelectedItem") { Mode = BindingMode.TwoWay });

            var chain = new ListBox { DisplayMemberPath = "ExceptionShortName" };
            chain.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("SelectedItem.InnerExceptions"));
            chain.SetBinding(Selector.SelectedItemProperty, new Binding("SelectedItem.SelectedException") { Mode = BindingMode.TwoWay });

            var message = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4) };
            message.SetBinding(TextBlock.TextProperty, new Binding("SelectedItem.SelectedException.Message"));

            var stackTrace = new FlowDocumentScrollViewer();
            stackTrace.SetBinding(FlowDocumentScrollViewer.DocumentProperty, new Binding("SelectedItem.SelectedException.Document"));

            var details = new DockPanel();
            DockPanel.SetDock(chain, Dock.Top);
            DockPanel.SetDock(message, Dock.Top);
            details.Children.Add(chain);
            details.Children.Add(message);
            details.Children.Add(stackTrace);

            var trail = new DockPanel();
            DockPanel.SetDock(exceptions, Dock.Left);
            trail.Children.Add(exceptions);
            trail.Children.Add(details);
            trail.SetBinding(VisibilityProperty, new Binding("HasValues") { Converter = new BooleanToVisibilityConverter() });

            var empty = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            empty.SetBinding(TextBlock.TextProperty, new Binding("MessageOnEmptyWindow"));

            var root = new Grid();
            root.Children.Add(empty);
            root.Children.Add(trail);
            Content = root;
        }
    }
}
