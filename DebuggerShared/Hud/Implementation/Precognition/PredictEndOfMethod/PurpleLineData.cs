using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod
{
    /// <summary>
    /// The code a prediction ran (Predict's purple line): from the start of the method's body up to where Predict
    /// stopped, and the node it stopped at (the method itself when it ran to the end).
    /// </summary>
    public class PurpleLineData
    {
        public PurpleLineData(TextSpan predictSpan, SyntaxNode predictNode)
        {
            PredictSpan = predictSpan;
            PredictNode = predictNode;
        }

        public TextSpan PredictSpan { get; }

        public SyntaxNode PredictNode { get; }
    }
}
