using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SolvaVex.DebuggerShared.UI;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Dialogs.TimeoutAbort
{
    /// <summary>
    /// Tells that reading a property timed out, and which (its data context is a <c>TimeoutAbortViewModel</c>: the
    /// property's name, and the OK command that closes the dialog).
    /// </summary>
    public class TimeoutAbortWindow : SolvaVexDialogWindow
    {
        public TimeoutAbortWindow()
        {
            Title = "Evaluation timed out";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowInTaskbar = false;

            var property = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(0, 6, 0, 0) };
            property.SetBinding(TextBlock.TextProperty, new Binding("TimeoutPropertyName"));

            var ok = new Button { Content = "OK", IsDefault = true, IsCancel = true, MinWidth = 75, Margin = new Thickness(0, 16, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            ok.SetBinding(Button.CommandProperty, new Binding("OKCommand"));

            var panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(new TextBlock { Text = "The debugger timed out while evaluating this property:" });
            panel.Children.Add(property);
            panel.Children.Add(ok);
            Content = panel;
        }
    }
}
