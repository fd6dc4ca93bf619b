using System.ComponentModel.Composition;
using DebuggerShared.Hud.InterLine;

namespace DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExceptionPrecognitionVisualization : InterlineVisualization
    {
        [ImportingConstructor]
        public ExceptionPrecognitionVisualization(OpenTextViewCollection openTextViewCollection, ExceptionPrecognitionAdornmentFactory adornmentFactory,
            ExceptionPrecognitionTaggerProvider taggerProvider)
            : base(openTextViewCollection, adornmentFactory, taggerProvider)
        {
        }
    }
}
