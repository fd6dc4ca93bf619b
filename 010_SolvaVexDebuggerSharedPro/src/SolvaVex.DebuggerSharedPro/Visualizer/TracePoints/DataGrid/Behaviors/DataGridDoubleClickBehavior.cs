/*
 * Runs a bound command when the user double-clicks an Xceed DataGridControl. The command argument
 * is the explicit CommandParameter if one is set, otherwise the grid's selected item. Both values
 * are dependency properties, so they can be bound from XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using Xceed.Wpf.DataGrid;

namespace SolvaVex.DebuggerSharedPro.Visualizer.TracePoints.DataGrid
{
  public class DataGridDoubleClickBehavior : Behavior<DataGridControl>
  {
    protected override void OnAttached()
    {
      base.OnAttached();
      AssociatedObject.MouseDoubleClick += AssociatedObjectMouseDoubleClick;
    }

    private void AssociatedObjectMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // An explicit CommandParameter takes precedence over the selection. If both are null, the
      // double-click does nothing.
      var commandParam = CommandParameter ?? this.AssociatedObject.SelectedItem;
      if (commandParam == null) return;
      // Command must be bound before a double-click arrives, because it is used without a null
      // check. Execute runs only when CanExecute agrees for the same argument.
      if (Command.CanExecute(commandParam))
        Command.Execute(commandParam);
    }

    /// <summary>
    /// The metadata has no callback; the value is read only at double-click time.
    /// </summary>
    public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(DataGridDoubleClickBehavior), new UIPropertyMetadata());
    public object CommandParameter
    {
      get => GetValue(CommandParameterProperty);
      set => SetValue(CommandParameterProperty, value);
    }

    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(DataGridDoubleClickBehavior), new UIPropertyMetadata());
    public ICommand Command
    {
      get => (ICommand)GetValue(CommandProperty);
      set => SetValue(CommandProperty, value);
    }
  }
}
