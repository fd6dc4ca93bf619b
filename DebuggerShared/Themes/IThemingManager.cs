using System;
using System.Windows.Media;

namespace DebuggerShared.Themes
{
    /// <summary>Visual Studio's current color theme, as SolvaVex's views and documents paint with it.</summary>
    public interface IThemingManager
    {
        /// <summary>Raised after Visual Studio's color theme has changed.</summary>
        event EventHandler<ThemeChangedEventArgs> ThemeChanged;

        /// <summary>The foreground of a text editor item ("Keyword", "String", "class name" …), or null when unknown.</summary>
        Color? GetVisualStudioItemForeground(string itemName);

        /// <summary>The brush that the application's resources hold under <paramref name="resourceKey" />, or null.</summary>
        Brush GetApplicationResourceBrush(object resourceKey);
    }
}
