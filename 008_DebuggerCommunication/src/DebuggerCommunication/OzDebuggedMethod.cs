using System.Collections.Generic;

namespace SolvaVex.CloudDebugger.Protocol
{
    public class OzDebuggedMethod
    {
        public string MethodIdentifier { get; set; }
        public string MethodName { get; set; }
        public string ClassName { get; set; }
        public string Text { get; set; }
        public string ContainingSourceFile { get; set; }
        public string FilePath { get; set; }
        public StackFrameInfo FrameInfo { get; set; }
        public OzExecutionPoint ExecutionPoint { get; set; }
        public OzPurpleLine PurpleLine { get; set; }
        public List<OzExceptionViewModel> ExceptionViewModels { get; set; }
        public OzTextSpan[] GrayOutDeadCodePaths { get; set; }
        public OzTextSpan[] GoToExecutionRanges { get; set; }
        public OzLoopState[] Loops { get; set; }
        public OzBranchState[] Branches { get; set; }
        public OzCompilationError[] CompilationErrors { get; set; }
        public List<OzExpressionWithValue> ValuesToDisplay { get; set; } = new List<OzExpressionWithValue>();
        public List<OzExpressionWithValue> RedFalseNodes { get; set; } = new List<OzExpressionWithValue>();
        public List<OzExpressionWithValue> GreenTrueNodes { get; set; } = new List<OzExpressionWithValue>();
        public List<OzTextSpan> StrikethroughUnevaluatedNodes { get; set; } = new List<OzTextSpan>();
    }
}
