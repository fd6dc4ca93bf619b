namespace DebuggerShared.Commands.Menus
{
    /// <summary>A menu of the items its builders offer for a context of type <typeparamref name="T"/>.</summary>
    public abstract class MenuFactory<T>
    {
    }
}
