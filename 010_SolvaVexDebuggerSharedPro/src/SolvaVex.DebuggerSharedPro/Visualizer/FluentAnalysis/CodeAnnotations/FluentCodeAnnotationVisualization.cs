using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Hud;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.CodeAnnotations
{
    /// <summary>
    /// Draws the code annotation of the selected LINQ item (bold, underlined) in a classification of its own, so that
    /// clearing it leaves the other HUD features' text formats alone.
    /// </summary>
    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("code")]
    [TagType(typeof(ClassificationTag))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FluentCodeAnnotationVisualization : ClassificationTextVisualization
    {
        [ImportingConstructor]
        public FluentCodeAnnotationVisualization(OpenTextViewCollection openTextViewCollection, IClassificationTypeRegistryService classificationRegistry, IClassificationFormatMapService formatMapService)
            : base(openTextViewCollection, classificationRegistry, formatMapService, "SolvaVex.FluentCodeAnnotationVisualization", p => p.SetBold(true).SetTextDecorations(TextDecorations.Underline))
        {
        }
    }
}
