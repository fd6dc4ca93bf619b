using System;

namespace DebuggerShared.Themes
{
    /// <summary>Tells the views that Visual Studio's theme changed; they read the new colours again.</summary>
    public class ThemeChangedEventArgs : EventArgs
    {
    }
}
