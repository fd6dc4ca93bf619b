using System.Windows;
using System.Windows.Media;

namespace SolvaVex.DebuggerSharedPro.Resources
{
    /// <summary>
    /// The menus' icons, which the menus name by their keys in the application's resources (where the package's theme
    /// dictionaries put them).
    /// </summary>
    public static class Resources
    {
        public static ImageSource WatchMenu_SaveValue => Find(nameof(WatchMenu_SaveValue));

        public static ImageSource QuickActions_CompareWithLeftSide => Find(nameof(QuickActions_CompareWithLeftSide));

        private static ImageSource Find(string key) => Application.Current?.TryFindResource(key) as ImageSource;
    }
}
