using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.Implementation.Simplify.Colorizer
{
    /// <summary>Draws the targets' text bold.</summary>
    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("code")]
    [TagType(typeof(ClassificationTag))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BoldTextVisualization : ClassificationTextVisualization
    {
        [ImportingConstructor]
        public BoldTextVisualization(OpenTextViewCollection openTextViewCollection, IClassificationTypeRegistryService classificationRegistry, IClassificationFormatMapService formatMapService)
            : base(openTextViewCollection, classificationRegistry, formatMapService, "SolvaVex.BoldTextVisualization", p => p.SetBold(true))
        {
        }
    }
}
