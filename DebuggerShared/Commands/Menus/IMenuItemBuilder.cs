using System.ComponentModel.Composition;

namespace DebuggerShared.Commands.Menus
{
    /// <summary>Builds the menu item offered for a context. Every builder is exported as one, so the providers of a
    /// context's menu gather them all.</summary>
    [InheritedExport]
    public interface IMenuItemBuilder<in T>
    {
        MenuItemViewModel Build(T context);
    }
}
