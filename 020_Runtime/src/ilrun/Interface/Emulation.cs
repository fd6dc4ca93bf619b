/*
 * Declares the callback signatures for emulation notifications: exceptions, emulated calls, frame
 * dumps, evaluator errors, and the begin and end of evaluations, method execution and real
 * function evaluations. All but BeginExecuteMethodEventHandler take a sequence number first, and
 * the call-related handlers also carry the IL offset of the call.
 */
using Ilrun.Tracking;

namespace Ilrun
{
   public delegate void EmulatorExceptionEventHandler(int sequenceNum, string message, int frameCount);
   public delegate void EmulatingCallEventHandler(int sequenceNum, int ilOffsetOfCall, string moduleName, string typeName, string methodName);
   public delegate void EmulatorFrameDumpEventHandler(int sequenceNum, int frameNum, int ilOffset, string textLines);
   public delegate void ExpressionEvaluatorErrorEventHandler(int sequenceNum, string message);
   public delegate void BeginEvaluationEventHandler(int sequenceNum, string expressionName);
   public delegate void BeginExecuteMethodEventHandler(string moduleName, string typeName, string methodName);
   public delegate void EndEvaluationEventHandler(int sequenceNum, bool succeeded);
   public delegate void BeginRealFuncEvalEventHandler(int sequenceNum, int ilOffsetOfCall, string moduleName, string typeName, string methodName);
   public delegate void EndRealFuncEvalEventHandler(int sequenceNum, int ilOffsetOfCall);
}
