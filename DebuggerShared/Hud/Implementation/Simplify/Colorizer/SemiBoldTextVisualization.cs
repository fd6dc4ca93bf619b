using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Media;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.Implementation.Simplify.Colorizer
{
    /// <summary>Draws the targets' text semi-bold.</summary>
    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("code")]
    [TagType(typeof(ClassificationTag))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SemiBoldTextVisualization : ClassificationTextVisualization
    {
        [ImportingConstructor]
        public SemiBoldTextVisualization(OpenTextViewCollection openTextViewCollection, IClassificationTypeRegistryService classificationRegistry, IClassificationFormatMapService formatMapService)
            : base(openTextViewCollection, classificationRegistry, formatMapService, "SolvaVex.SemiBoldTextVisualization",
                p => p.TypefaceEmpty ? p.SetBold(true) : p.SetTypeface(new Typeface(p.Typeface.FontFamily, p.Typeface.Style, FontWeights.SemiBold, p.Typeface.Stretch)))
        {
        }
    }
}
