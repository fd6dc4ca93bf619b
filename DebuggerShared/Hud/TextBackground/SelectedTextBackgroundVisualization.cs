using System.ComponentModel.Composition;
using System.Windows.Media;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.TextBackground
{
    /// <summary>Puts a background behind the targets' text (the part whose results are shown).</summary>
    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("code")]
    [TagType(typeof(ClassificationTag))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SelectedTextBackgroundVisualization : ClassificationTextVisualization
    {
        [ImportingConstructor]
        public SelectedTextBackgroundVisualization(OpenTextViewCollection openTextViewCollection, IClassificationTypeRegistryService classificationRegistry, IClassificationFormatMapService formatMapService)
            : base(openTextViewCollection, classificationRegistry, formatMapService, "SolvaVex.SelectedTextBackgroundVisualization", p => p.SetBackground(Color.FromRgb(0xFF, 0xE8, 0xA6)).SetBackgroundOpacity(0.6))
        {
        }
    }
}
