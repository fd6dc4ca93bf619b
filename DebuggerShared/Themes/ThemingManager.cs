using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Media;
using VisualStudioServices = DebuggerShared.Services.VisualStudioServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell.Interop;

namespace DebuggerShared.Themes
{
    /// <summary>
    /// Follows Visual Studio's color theme (<see cref="VSColorTheme" />) and reads the text editor's item colors from
    /// Visual Studio's font and color storage.
    /// </summary>
    [Export(typeof(IThemingManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ThemingManager : IThemingManager
    {
        private static readonly Guid TextEditorCategory = new Guid("A27B4E24-A735-4D1D-B8E7-9716E1E3D8E0");

        public ThemingManager()
        {
            VSColorTheme.ThemeChanged += e => ThemeChanged?.Invoke(this, new ThemeChangedEventArgs());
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
