using System;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    // Event handler types.
    // BeginEvaluation raised to start messaging for an expression evaluation.
    // Data expressions passed as a parameter.
    //
    public delegate void BeginEvaluationEventHandler(int sequenceNum, string expressionName);
    /// <summary>
    /// Closes the span opened by BeginEvaluation. Both carry a sequenceNum that a subscriber can
    /// use to pair them.
    /// </summary>
    public delegate void EndEvaluationEventHandler(int sequenceNum, bool succeeded);

    // BeginRealFuncEval raised to start delimiting a call to the real function evaluator.
    // EndRealFuncEval raised to end this.
    //
    public delegate void BeginRealFuncEvalEventHandler(int sequenceNum, int IPOfCall, string moduleName, string parentTypeName, string methodName);
    /// <summary>
    /// The parameter is named ILOffsetOfCall here, while BeginRealFuncEval calls the same position
    /// IPOfCall. Callers pass an IL offset to both.
    /// </summary>
    public delegate void EndRealFuncEvalEventHandler(int sequenceNum, int ILOffsetOfCall);

    /// <summary>
    /// Reports an HRESULT from a real func-eval. willRetry tells the subscriber whether another
    /// attempt will follow.
    /// </summary>
    public delegate void RealFuncEvalExceptionEventHandler(int sequenceNum, int hr, String error, bool willRetry);

    // EmulatingCall raised to start delimiting a call to the emulator.
    //
    public delegate void EmulatingCallEventHandler(int sequenceNum, int IPOfCall, string moduleName, string parentTypeName, string methodName);

    // EmulatorException raised after an emulator error or emulated exception.
    // EmulatorFrameDump raised after that, for each call stack frame in the exception (with detailed info)
    //
    public delegate void EmulatorExceptionEventHandler(int sequenceNum, string message, int frameCount);
    /// <summary>
    /// depth is the index of the frame in the exception's virtual call stack. frameText is that
    /// frame's detailed dump lines joined with "\n".
    /// </summary>
    public delegate void EmulatorFrameDumpEventHandler(int sequenceNum, int depth, int currentIP, string frameText);

    // Emitted when a debugger expression evaluation has triggered an emulated method that calls into an unmanaged ICD method
    // Debugger has no way to report this emulator limitation back to a user, so we emit it as a trace event for now.
    //
    public delegate void ExpressionEvaluatorErrorEventHandler(int sequenceNum, String message);

    // Raised for each method verified as safe-to-emulate
    //
    public delegate void BeginExecuteMethodEventHandler(string moduleName, string parentTypeName, string methodName);
    /// <summary>
    /// Used for EndExecuteMethod. It carries no arguments, so subscribers must match it to the most
    /// recent BeginExecuteMethod by nesting.
    /// </summary>
    public delegate void NoArgumentEventHandler();

    // This was originaly just a direct call-in for the expression evaluator to plumb all of the Emulator trace events (which
    // actually only benifit EE users). Now it serves a wider purpose including as a breadcrumb trail for Clr40Walker as it
    // executes sketchy-managed code to navigate the CLR 4 runtime from out-of-process.
    //
    public class TraceEvents
    {
        /// <summary>
        /// TraceEvents is a singleton; all call-ins go through Instance, so subscribers attach to
        /// that one object.
        /// </summary>
        private TraceEvents()
        {

        }

        public static readonly TraceEvents Instance = new TraceEvents();

        //
        // Events
        //

        public event BeginEvaluationEventHandler BeginEvaluation;
        public event EndEvaluationEventHandler EndEvaluation;

        public event BeginRealFuncEvalEventHandler BeginRealFuncEval;
        public event EndRealFuncEvalEventHandler EndRealFuncEval;

        public event RealFuncEvalExceptionEventHandler RealFuncEvalException;

        public event EmulatingCallEventHandler EmulatingCall;

        public event EmulatorExceptionEventHandler EmulatorException;
        public event EmulatorFrameDumpEventHandler EmulatorFrameDump;

        public event ExpressionEvaluatorErrorEventHandler ExpressionEvaluatorError;

        public event BeginExecuteMethodEventHandler BeginExecuteMethod;
        public event NoArgumentEventHandler EndExecuteMethod;

        //
        // Call-in
        //

        internal void OnBeginEvaluation(int sequenceNum, string expressionName)
        {
            if (BeginEvaluation != null)
            {
                BeginEvaluation(sequenceNum, expressionName);
            }
        }

        /// <summary>
        /// Type-proxy, results-view, dynamic-view and property-getter evaluations reuse
        /// BeginEvaluation with a descriptive name. They still close through OnEndEvaluation.
        /// </summary>
        internal void OnBeginInstantiateTypeProxy(int sequenceNum, Microsoft.VisualStudio.Debugger.Metadata.Type proxyType)
        {
            if (BeginEvaluation != null)
            {
                BeginEvaluation(sequenceNum, "Instantiate type proxy: " + proxyType.FullName);
            }
        }

        internal void OnBeginInstantiateResultsViewProxy(int sequenceNum, Microsoft.VisualStudio.Debugger.Metadata.Type enumerableInterface)
        {
            if (BeginEvaluation != null)
            {
                BeginEvaluation(sequenceNum, "Instantiate results view proxy with interface type " + enumerableInterface.FullName);
            }
        }

        internal void OnBeginInstantiateDynamicViewProxy(int sequenceNum)
        {
            if (BeginEvaluation != null)
            {
                BeginEvaluation(sequenceNum, "Instantiate dynamic view proxy.");
            }
        }

        internal void OnBeginExecutePropertyGetter(int sequenceNum, PropertyInfo property)
        {
            if (BeginEvaluation != null)
            {
                BeginEvaluation(sequenceNum, "Executing Property Getter: " + property.Name);
            }
        }

        internal void OnEndEvaluation(int sequenceNum, bool succeeded)
        {
            if (EndEvaluation != null)
            {
                EndEvaluation(sequenceNum, succeeded);
            }
        }

        /// <summary>
        /// Method-based events flatten the MethodBase into module name, declaring type's ToString()
        /// and method name, so subscribers need no metadata types.
        /// </summary>
        internal void OnBeginRealFuncEval(int sequenceNum, int ilOffsetOfCall, MethodBase method)
        {
            if (BeginRealFuncEval != null)
            {
                BeginRealFuncEval(sequenceNum, ilOffsetOfCall, method.Module.Name, method.DeclaringType.ToString(), method.Name);
            }
        }

        internal void OnEndRealFuncEval(int sequenceNum, int ilOffsetOfCall)
        {
            if (EndRealFuncEval != null)
            {
                EndRealFuncEval(sequenceNum, ilOffsetOfCall);
            }
        }

        internal void OnEmulatingCall(int sequenceNum, int ilOffsetOfCall, MethodBase method)
        {
            if (EmulatingCall != null)
            {
                EmulatingCall(sequenceNum, ilOffsetOfCall, method.Module.Name, method.DeclaringType.ToString(), method.Name);
            }
        }

        internal void OnEmulatorException(int sequenceNum, InterpreterExecutionException exception)
        {
            // Nothing is raised unless both handlers are attached. A subscriber never sees the
            // exception header without its frame dumps, or dumps without the header.
            if (EmulatorException != null && EmulatorFrameDump != null)
            {
                // The frame count goes out first so a subscriber knows how many EmulatorFrameDump
                // events follow for this sequenceNum.
                EmulatorException(sequenceNum, exception.Message, exception.VirtualCallStack.Length);

                for (int i = 0; i < exception.VirtualCallStack.Length; i++)
                {
                    if (EmulatorFrameDump != null)
                    {
                        // Requests the "why" details without safe mode or disassembly.
                        const bool fWhy = true;
                        const bool fSafeMode = false;
                        const bool fDisassemble = false;
                        string[] dump = exception.VirtualCallStack[i].DumpDetailedInformation(fWhy, fSafeMode, fDisassemble);
                        EmulatorFrameDump(sequenceNum, i, exception.VirtualCallStack[i].IP, String.Join("\n", dump));
                    }
                }                
            }
        }

        internal void OnExpressionEvaluatorError(int sequenceNum, string message)
        {
            if (ExpressionEvaluatorError != null)
            {
                ExpressionEvaluatorError(sequenceNum, message);
            }
        }

        internal void OnRealFuncEvalException(int sequenceNum, int hr, String error, bool willRetry)
        {
            if (RealFuncEvalException != null)
            {
                RealFuncEvalException(sequenceNum, hr, error, willRetry);
            }
        }

        internal void OnBeginExecuteMethod(MethodBase method)
        {
            if (BeginExecuteMethod != null)
            {
                BeginExecuteMethod(method.Module.Name, method.DeclaringType.ToString(), method.Name);
            }
        }

        internal void OnEndExecuteMethod()
        {
            if (EndExecuteMethod != null)
            {
                EndExecuteMethod();
            }

        }
    }
}
