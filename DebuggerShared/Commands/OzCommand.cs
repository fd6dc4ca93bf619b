using System;
using System.Windows.Input;

namespace DebuggerShared.Commands
{
    /// <summary>
    /// A SolvaVex command on a context (a value, the caret position, a declaration …), offered in menus by
    /// <see cref="Menus.OzCommandMenuItemBuilder{T}"/>.
    /// </summary>
    public abstract class OzCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public abstract bool CanExecute(object parameter);

        public abstract void Execute(object parameter);

        protected void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
