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

        protected OzCommand Command => _command;

        protected override bool IsVisible(T context) => _command != null && _command.CanExecute(context);

        /// <summary>Whether the item shows a check mark (a command that turns a mode on and off).</summary>
        protected virtual bool GetIsChecked(T context) => false;

        protected override void Fill(MenuItemViewModel viewModel, T context)
        {
            base.Fill(viewModel, context);
            viewModel.Command = _command;
            viewModel.CommandParameter = context;
            viewModel.IsChecked = GetIsChecked(context);
        }
    }
}
