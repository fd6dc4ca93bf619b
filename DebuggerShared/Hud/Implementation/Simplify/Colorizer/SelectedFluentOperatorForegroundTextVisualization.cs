using System.ComponentModel.Composition;
using System.Windows.Media;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.Implementation.Simplify.Colorizer
{
    /// <summary>Draws the name of the selected LINQ operator in the selection's colour.</summary>
    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("code")]
    [TagType(typeof(ClassificationTag))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SelectedFluentOperatorForegroundTextVisualization : ClassificationTextVisualization
    {
        [ImportingConstructor]
        public SelectedFluentOperatorForegroundTextVisualization(OpenTextViewCollection openTextViewCollection, IClassificationTypeRegistryService classificationRegistry, IClassificationFormatMapService formatMapService)
            : base(openTextViewCollection, classificationRegistry, formatMapService, "SolvaVex.SelectedFluentOperatorForegroundTextVisualization", p => p.SetForeground(Color.FromRgb(0xE5, 0x6A, 0x00)))
        {
        }
    }
}
