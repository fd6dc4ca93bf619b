using System.Collections.Generic;
using ICSharpCode.Decompiler.CSharp.Syntax;
using ICSharpCode.Decompiler.DebugInfo;
using ICSharpCode.Decompiler.TypeSystem;
using SolvaVex.CloudDebugger.Protocol;

namespace SolvaVex.Infrastructure.Decompilation
{
    public class DecompiledMethod
    {
        public string CompleteFileSourceCode { get; set; }
        public OzTextSpan ExecutionPoint { get; set; }
        public bool IsTopFrame { get; set; }
        public SyntaxTree CompleteFileSyntaxTree { get; set; }
        public List<SequencePoint> SequencePoints { get; set; }
        public EntityDeclaration MethodOrAccessorSyntaxNode { get; set; }
        public IMethod MethodOrAccessorSymbol { get; set; }
    }
}
