namespace DebuggerShared.Commands.Menus
{
    /// <summary>Builds the menu item offered for a context.</summary>
    public interface IMenuItemBuilder<in T>
    {
        MenuItemViewModel Build(T context);
    }
}
