using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod
{
    /// <summary>
    /// The method of the current stack frame that Predict runs: its declaration, the semantic model of its document
    /// (whose compilation holds the references the method is compiled against) and the values of its arguments.
    /// </summary>
    public class PredictedMethod
    {
        public PredictedMethod(MethodDeclarationSyntax method, SemanticModel semanticModel, IReadOnlyList<object> arguments)
        {
            Method = method;
            SemanticModel = semanticModel;
            Arguments = arguments;
        }

        public MethodDeclarationSyntax Method { get; }

        public SemanticModel SemanticModel { get; }

        public IReadOnlyList<object> Arguments { get; }
    }
}
