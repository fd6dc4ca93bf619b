using System;
using System.Windows.Media;

namespace DebuggerShared.Themes
{
    /// <summary>Visual Studio's current colour theme, as SolvaVex's own views read it.</summary>
    public interface IThemingManager
    {
        /// <summary>Raised after the user picks another Visual Studio theme.</summary>
        event EventHandler<ThemeChangedEventArgs> ThemeChanged;

        /// <summary>The text editor's foreground colour of a "Fonts and Colors" display item ("Keyword", "String" …); null when unknown.</summary>
        Color? GetVisualStudioItemForeground(string displayItemName);

        /// <summary>The brush the application's resources hold under one of the <c>ThemeResources…</c> keys.</summary>
        Brush GetApplicationResourceBrush(object resourceKey);
    }
}
