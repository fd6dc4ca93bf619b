using System.ComponentModel.Composition;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Hud.Implementation.Simplify.Interline;

namespace DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition
{
    /// <summary>The annotation of a part that throws: its value (the exception), as the statement values show a value.</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExceptionPrecognitionAdornmentFactory : SimplifyAdornmentFactory
    {
        [ImportingConstructor]
        public ExceptionPrecognitionAdornmentFactory(CompleteExpressionViewModelRepository repository)
            : base(repository)
        {
        }
    }
}
