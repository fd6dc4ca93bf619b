/*
 * Supplies icon images for watch tree nodes by delegating to the imported IGlyphProvider. Custom
 * expression nodes get the provider's custom expression image. Other nodes use the first value
 * they show: a value that implements IDataValueGlyphProvider supplies its own glyph, and any other
 * value gets the provider's default glyph.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Glyph;
using DebuggerShared.Extension_Methods.Helpers;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.Roslyn;
using System.Windows.Controls;
using Image = System.Windows.Controls.Image;
using System.Windows;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DebuggerGlyphsService : IDebuggerGlyphsService
    {
        private readonly IGlyphProvider _glyphProvider;
        private readonly IThemingManager _themingManager;

        [ImportingConstructor]
        public DebuggerGlyphsService(IGlyphProvider glyphProvider, IThemingManager themingManager)
        {
            try
            {
                _glyphProvider = glyphProvider;
                _themingManager = themingManager;
            }
            catch (Exception ex)
            {
                // A failure is only logged, without the error UI, and the part is still created.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        /// <summary>
        /// Exports the same shared instance under the IDebuggerGlyphsService contract as well.
        /// </summary>
        [Export]
        public IDebuggerGlyphsService ExportAsIDebuggerGlyphService => this;
        
        public Image GetImage(WatchTreeNode node)
        {
            if (!node.IsCustomExpressionNode)
            {
                // Only the first shown value picks the glyph; First throws if the node shows no
                // values.
                return GetImage(node.GetValuesShownInNode().First());
            }
            else
            {
                return GetCustomExpressionImage();
            }
        }

        public Image GetImage(ISymbol forSymbol) => _glyphProvider.GetGlyph(forSymbol);

        private Image GetImage(IDataValue value)
        {
            if (value is IDataValueGlyphProvider glyphProvider)
            {
                return glyphProvider.GetGlyph(_glyphProvider);
            }

            return _glyphProvider.DefaultGlyph;
        }

        private Image GetCustomExpressionImage()
        {
            return _glyphProvider.GetCustomExpressionImage();
        }


    }
}
