using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Media;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition
{
    /// <summary>Underlines the targets' text in red (code that will throw).</summary>
    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("code")]
    [TagType(typeof(ClassificationTag))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExceptionPrecognitionTextVisualization : ClassificationTextVisualization
    {
        [ImportingConstructor]
        public ExceptionPrecognitionTextVisualization(OpenTextViewCollection openTextViewCollection, IClassificationTypeRegistryService classificationRegistry, IClassificationFormatMapService formatMapService)
            : base(openTextViewCollection, classificationRegistry, formatMapService, "SolvaVex.ExceptionPrecognitionTextVisualization",
                p => p.SetTextDecorations(new TextDecorationCollection { new TextDecoration(TextDecorationLocation.Underline, new Pen(Brushes.Red, 1), 0, TextDecorationUnit.FontRecommended, TextDecorationUnit.FontRecommended) }))
        {
        }
    }
}
