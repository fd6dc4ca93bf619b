using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Media;
using DebuggerShared.Services;
using EnvDTE;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Themes
{
    /// <summary>
    /// Follows Visual Studio's theme: keeps SolvaVex's theme brushes in the application's resources, reads the
    /// editor's "Fonts and Colors" items, and tells the views when the theme changes.
    /// </summary>
    [Export(typeof(IThemingManager))]
    public class ThemingManager : IThemingManager
    {
        public ThemingManager()
        {
            VSColorTheme.ThemeChanged += OnVisualStudioThemeChanged;
            UpdateApplicationResources();
        }

        public event EventHandler<ThemeChangedEventArgs> ThemeChanged;

        public Color? GetVisualStudioItemForeground(string displayItemName)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            var items = VisualStudioServices.Dte?.Properties["FontsAndColors", "TextEditor"]?.Item("FontsAndColorsItems")?.Object as FontsAndColorsItems;
            if (items == null)
                return null;
            foreach (ColorableItems item in items)
            {
                if (string.Equals(item.Name, displayItemName, StringComparison.OrdinalIgnoreCase))
                    return FromOleColor(item.Foreground);
            }
            return null;
        }

        public Brush GetApplicationResourceBrush(object resourceKey) =>
            Application.Current?.TryFindResource(resourceKey) as Brush;

        private void OnVisualStudioThemeChanged(Microsoft.VisualStudio.PlatformUI.ThemeChangedEventArgs e)
        {
            UpdateApplicationResources();
            ThemeChanged?.Invoke(this, new ThemeChangedEventArgs());
        }

        private static void UpdateApplicationResources()
        {
            var resources = Application.Current?.Resources;
            if (resources == null)
                return;
            resources[ThemeResourcesText.MainTextForegroundBrushKey] = ThemedBrush(EnvironmentColors.ToolWindowTextColorKey);
            resources[ThemeResourcesText.QuickActionEmphasisColorBrushKey] = ThemedBrush(EnvironmentColors.ControlLinkTextColorKey);
            resources[ThemeResourcesStackTraceView.StackTraceClassBrushBrushKey] = ThemedBrush(EnvironmentColors.ClassDesignerClassCompartmentColorKey);
            resources[ThemeResourcesStackTraceView.StackTraceMethodBrushBrushKey] = ThemedBrush(EnvironmentColors.ToolWindowTextColorKey);
            resources[ThemeResourcesStackTraceView.StackTraceNonUserCodeBrushBrushKey] = ThemedBrush(EnvironmentColors.SystemGrayTextColorKey);
            resources[ThemeResourcesList.ListItemBackgroundMouseOverBrushKey] = ThemedBrush(EnvironmentColors.CommandBarMouseOverBackgroundBeginColorKey);
        }

        private static Brush ThemedBrush(ThemeResourceKey key)
        {
            var color = VSColorTheme.GetThemedColor(key);
            var brush = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
            brush.Freeze();
            return brush;
        }

        // An OLE colour holds red in the low byte, then green, then blue.
        private static Color FromOleColor(uint oleColor) =>
            Color.FromRgb((byte)(oleColor & 0xFF), (byte)((oleColor >> 8) & 0xFF), (byte)((oleColor >> 16) & 0xFF));
    }
}
