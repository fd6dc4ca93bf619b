using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Media;
using VisualStudioServices = DebuggerShared.Services.VisualStudioServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell.Interop;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Themes
{
    /// <summary>
    /// Follows Visual Studio's color theme (<see cref="VSColorTheme" />) and reads the text editor's item colors from
    /// Visual Studio's font and color storage. At start and after every theme change it puts SolvaVex's own brushes
    /// (<see cref="ThemeResourcesText" />, <see cref="ThemeResourcesStackTraceView" />, <see cref="ThemeResourcesList" />)
    /// into the application's resources, made from the theme's colors.
    /// </summary>
    [Export(typeof(IThemingManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ThemingManager : IThemingManager, IStartable
    {
        private static readonly Guid TextEditorCategory = new Guid("A27B4E24-A735-4D1D-B8E7-9716E1E3D8E0");
        private const string DataTipTextBrushKey = "DataTipTextBrush";
        private readonly ResourceDictionary _brushes = new ResourceDictionary();

        public ThemingManager()
        {
            VSColorTheme.ThemeChanged += e =>
            {
                UpdateBrushes();
                ThemeChanged?.Invoke(this, new ThemeChangedEventArgs());
            };
        }

        public bool CanWaitForIdle => false;

        public void Start()
        {
            var resources = Application.Current?.Resources;
            if (resources != null && !resources.MergedDictionaries.Contains(_brushes))
            {
                resources.MergedDictionaries.Add(_brushes);
            }
            UpdateBrushes();
        }

        private void UpdateBrushes()
        {
            var text = ThemedColor(EnvironmentColors.ToolWindowTextColorKey);
            var className = GetVisualStudioItemForeground("class name") ?? text;
            _brushes[ThemeResourcesText.MainTextForegroundBrushKey] = Frozen(text);
            _brushes[DataTipTextBrushKey] = Frozen(text);
            _brushes[ThemeResourcesText.QuickActionEmphasisColorBrushKey] = Frozen(className);
            _brushes[ThemeResourcesStackTraceView.StackTraceClassBrushBrushKey] = Frozen(className);
            _brushes[ThemeResourcesStackTraceView.StackTraceMethodBrushBrushKey] =
                Frozen(GetVisualStudioItemForeground("method name") ?? GetVisualStudioItemForeground("Identifier") ?? text);
            _brushes[ThemeResourcesStackTraceView.StackTraceNonUserCodeBrushBrushKey] = Frozen(ThemedColor(EnvironmentColors.SystemGrayTextColorKey));
            _brushes[ThemeResourcesList.ListItemBackgroundMouseOverBrushKey] =
                Frozen(ThemedColor(EnvironmentColors.CommandBarMouseOverBackgroundBeginColorKey));
        }

        private static Color ThemedColor(Microsoft.VisualStudio.Shell.ThemeResourceKey key)
        {
            var color = VSColorTheme.GetThemedColor(key);
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        private static Brush Frozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        public event EventHandler<ThemeChangedEventArgs> ThemeChanged;

        public Color? GetVisualStudioItemForeground(string itemName)
        {
            var storage = VisualStudioServices.GetService(typeof(SVsFontAndColorStorage)) as IVsFontAndColorStorage;
            if (storage == null)
            {
                return null;
            }

            var category = TextEditorCategory;
            if (storage.OpenCategory(ref category, (uint)(__FCSTORAGEFLAGS.FCSF_READONLY | __FCSTORAGEFLAGS.FCSF_LOADDEFAULTS)) != VSConstants.S_OK)
            {
                return null;
            }

            try
            {
                var info = new ColorableItemInfo[1];
                if (storage.GetItem(itemName, info) != VSConstants.S_OK || info[0].bForegroundValid == 0)
                {
                    return null;
                }

                return ToColor(info[0].crForeground);
            }
            finally
            {
                storage.CloseCategory();
            }
        }

        public Brush GetApplicationResourceBrush(object resourceKey)
        {
            return Application.Current?.TryFindResource(resourceKey) as Brush;
        }

        private static Color? ToColor(uint colorRef)
        {
            var utilities = VisualStudioServices.GetService(typeof(SVsFontAndColorStorage)) as IVsFontAndColorUtilities;
            if (utilities != null && utilities.GetColorType(colorRef, out int colorType) == VSConstants.S_OK)
            {
                if (colorType == (int)__VSCOLORTYPE.CT_SYSCOLOR && utilities.GetEncodedSysColor(colorRef, out int sysColor) == VSConstants.S_OK)
                {
                    var drawingColor = System.Drawing.ColorTranslator.FromWin32(NativeMethods.GetSysColor(sysColor));
                    return Color.FromRgb(drawingColor.R, drawingColor.G, drawingColor.B);
                }

                if (colorType != (int)__VSCOLORTYPE.CT_RAW)
                {
                    return null;
                }
            }

            // A COLORREF is 0x00BBGGRR.
            return Color.FromRgb((byte)(colorRef & 0xFF), (byte)((colorRef >> 8) & 0xFF), (byte)((colorRef >> 16) & 0xFF));
        }

        private static class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("user32.dll")]
            public static extern int GetSysColor(int index);
        }
    }
}
