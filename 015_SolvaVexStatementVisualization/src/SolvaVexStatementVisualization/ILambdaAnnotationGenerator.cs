using Microsoft.CodeAnalysis;

namespace SolvaVex.StatementVisualization
{
    /// <summary>Gives each lambda of a rewritten query an annotation of its own, to find it again after later rewrites.</summary>
    public interface ILambdaAnnotationGenerator
    {
        SyntaxAnnotation GenerateLambdaAnnotation();
    }
}
