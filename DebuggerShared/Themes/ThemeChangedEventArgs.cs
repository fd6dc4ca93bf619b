using System;

namespace DebuggerShared.Themes
{
    /// <summary>Raised by <see cref="IThemingManager.ThemeChanged" /> when Visual Studio's color theme has changed.</summary>
    public class ThemeChangedEventArgs : EventArgs
    {
    }
}
