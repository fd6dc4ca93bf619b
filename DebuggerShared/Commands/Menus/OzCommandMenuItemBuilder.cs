namespace DebuggerShared.Commands.Menus
{
    /// <summary>Offers an <see cref="OzCommand"/> on a context: the item is shown where the command can execute.</summary>
    public abstract class OzCommandMenuItemBuilder<T> : MenuItemBuilder<T>
    {
        private readonly OzCommand _command;

        protected OzCommandMenuItemBuilder(OzCommand command)
        {
            _command = command;
        }

        protected override bool IsVisible(T context) => _command != null && _command.CanExecute(context);

        protected override void Fill(MenuItemViewModel viewModel, T context)
        {
            base.Fill(viewModel, context);
            viewModel.Command = _command;
            viewModel.CommandParameter = context;
        }
    }
}
