using System.ComponentModel.Composition;
using System.Windows;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.Implementation.Simplify.Colorizer
{
    /// <summary>Draws the targets' text bold and underlined.</summary>
    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("code")]
    [TagType(typeof(ClassificationTag))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BoldUnderLinedTextVisualization : ClassificationTextVisualization
    {
        [ImportingConstructor]
        public BoldUnderLinedTextVisualization(OpenTextViewCollection openTextViewCollection, IClassificationTypeRegistryService classificationRegistry, IClassificationFormatMapService formatMapService)
            : base(openTextViewCollection, classificationRegistry, formatMapService, "SolvaVex.BoldUnderLinedTextVisualization", p => p.SetBold(true).SetTextDecorations(TextDecorations.Underline))
        {
        }
    }
}
