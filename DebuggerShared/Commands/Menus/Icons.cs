namespace DebuggerShared.Commands.Menus
{
    /// <summary>The icons of menu items: each name is the resource key the item's icon is looked up under.</summary>
    public static class Icons
    {
        public const string Copy = nameof(Copy);
        public const string StackOverflow16 = nameof(StackOverflow16);
    }
}
