using System.ComponentModel.Composition;
using System.Windows.Media;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.TextBackground
{
    /// <summary>Puts a light background behind the targets' text (what the mouse or a highlighted menu item points at).</summary>
    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("code")]
    [TagType(typeof(ClassificationTag))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HoverTextBackgroundVisualization : ClassificationTextVisualization
    {
        [ImportingConstructor]
        public HoverTextBackgroundVisualization(OpenTextViewCollection openTextViewCollection, IClassificationTypeRegistryService classificationRegistry, IClassificationFormatMapService formatMapService)
            : base(openTextViewCollection, classificationRegistry, formatMapService, "SolvaVex.HoverTextBackgroundVisualization", p => p.SetBackground(Color.FromRgb(0xC6, 0xDB, 0xF5)).SetBackgroundOpacity(0.5))
        {
        }
    }
}
