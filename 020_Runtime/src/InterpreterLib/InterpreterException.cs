using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    /// <summary>
    /// An exception thrown by the program being interpreted that sends us to an "exception state".
    /// </summary>
    [Serializable]
    internal sealed class InterpreterException : BaseInterpreterException
    {
        /// <summary>
        /// Not serialized; a deserialized instance has a null ExceptionSlot.
        /// </summary>
        [NonSerialized]
        private Slot m_exceptionSlot;

        private InterpreterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Wraps an exception raised by the interpreted program. It is not an
        /// InterpreterExecutionException, so it carries no message and no virtual call stack.
        /// </summary>
        internal InterpreterException(Slot exceptionSlot)
        {
            m_exceptionSlot = exceptionSlot;
        }

        /// <summary>
        /// Determines the exception thrown by the program
        /// </summary>
        public Slot ExceptionSlot
        {
            get { return m_exceptionSlot; }
        }
    }

    /// <summary>
    /// An unexpected error in the interpreter
    /// </summary>
    [Serializable]
    internal class InterpreterExecutionException : BaseInterpreterException
    {
        /// <summary>
        /// Snapshot of the virtual call stack at construction. It is never null except after
        /// deserialization, because that constructor skips Initialize.
        /// </summary>
        private IVirtualStackFrame[] m_virtualCallstack;

        public InterpreterExecutionException()
        {
            Initialize();
        }

        public InterpreterExecutionException(string message)
            : base(message)
        {
            Initialize();
        }

        public InterpreterExecutionException(string message, Exception innerException)
            : base(message, innerException)
        {
            Initialize();
        }

        protected InterpreterExecutionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public IVirtualStackFrame[] VirtualCallStack
        {
            get { return m_virtualCallstack; }
        }

        /// <summary>
        /// Frames are copied into a new array, so later changes to the live stack leave the
        /// snapshot unchanged. With no current stack, the result is an empty array.
        /// </summary>
        private void Initialize()
        {
            if (VirtualMachine.CurrentVirtualCallStack == null)
            {
                m_virtualCallstack = new IVirtualStackFrame[0];
                return;
            }

            var frames = new List<IVirtualStackFrame>();
            foreach (IVirtualStackFrame frame in VirtualMachine.CurrentVirtualCallStack)
            {
                frames.Add(frame);
            }
            m_virtualCallstack = frames.ToArray();
        }
    }

    /// <summary>
    /// An exception thrown by the interpreter 
    /// </summary>
    [Serializable]
    internal class AssertedInterpreterExecutionException : InterpreterExecutionException
    {
        /// <summary>
        /// Reaches Initialize through the base constructor, so even this form captures the virtual
        /// call stack.
        /// </summary>
        public AssertedInterpreterExecutionException()
        {
        }

        public AssertedInterpreterExecutionException(string message) : base(message)
        {
        }

        public AssertedInterpreterExecutionException(string message, Exception innerException) : base(message,
            innerException)
        {
        }

        protected AssertedInterpreterExecutionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A transparent proxy could not be decoded
    /// </summary>
    internal class UnableToDecodeTransparentProxyException : InterpreterExecutionException
    {
        public UnableToDecodeTransparentProxyException() : base("Unable to decode transparent proxy")
        {
        }

        public UnableToDecodeTransparentProxyException(string message) : base(message)
        {
        }

        public UnableToDecodeTransparentProxyException(string message, Exception innerException) : base(message,
            innerException)
        {
        }

        protected UnableToDecodeTransparentProxyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// An exception thrown by the interpreter when invoking a method via ReflectionInvoker
    /// </summary>
    [Serializable]
    internal class ReflectionInvokerException : InterpreterExecutionException
    {
        public readonly MethodBase Method;

        internal static ReflectionInvokerException Create(MethodBase method)
        {
            // method must not be null, because its Name goes into the message.
            string message = "Cannot execute method " + method.Name + " because there is no corresponding lmr method";
            return new ReflectionInvokerException(method, message);
        }

        private ReflectionInvokerException(MethodBase method, string message) : base(message)
        {
            Method = method;
        }

        protected ReflectionInvokerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Decoding an exception stack trace is not supported.
    /// </summary>
    [Serializable]
    internal class ExceptionStackTraceNotSupportedException : InterpreterExecutionException
    {
        internal ExceptionStackTraceNotSupportedException() : base("Decoding exception stack trace not supported")
        {
        }

        private ExceptionStackTraceNotSupportedException(string message) : base(message)
        {
        }

        protected ExceptionStackTraceNotSupportedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Stop the VM when an instruction threshold is hit.
    /// </summary>
    [Serializable]
    internal class MaxInstructionCountExceededException : InterpreterExecutionException
    {
        /// <summary>
        /// The base class captures the virtual call stack at the point where the limit is hit.
        /// </summary>
        public MaxInstructionCountExceededException() : base("Maximum instruction count exceeded")
        {
        }

        public MaxInstructionCountExceededException(string message) : base(message)
        {
        }

        public MaxInstructionCountExceededException(string message, Exception innerException) : base(message,
            innerException)
        {
        }

        protected MaxInstructionCountExceededException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Thrown when a virtual stackoverflow occurs and StackOverflowHandling is set to StackOverflowBehavior.FailImmediately.
    /// </summary>
    internal class StackOverflowAbortException : InterpreterExecutionException
    {
        /// <summary>
        /// Only a fixed message; there is no inner exception or serialization constructor.
        /// </summary>
        public StackOverflowAbortException() :
            base("A virtual StackOverflow has occured with the option StackOverflowBehavior.FailImmediately set")
        {
        }
    }

    /// <summary>
    /// Stop the VM when a timeout has been exceeded
    /// </summary>
    [Serializable]
    internal class VilTimeoutException : InterpreterExecutionException
    {
        /// <summary>
        /// As above, the base class captures the virtual call stack at the moment of the timeout.
        /// </summary>
        public VilTimeoutException() : base("Maximum time limit for IL interpretation reached")
        {
        }

        public VilTimeoutException(string message) : base(message)
        {
        }

        public VilTimeoutException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected VilTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Not supported
    /// </summary>
    [Serializable]
    internal class FunctionCallNotSupportedException : InterpreterExecutionException
    {
        internal FunctionCallNotSupportedException() : base("Function call not supported")
        {
        }

        private FunctionCallNotSupportedException(string message) : base(message)
        {
        }

        protected FunctionCallNotSupportedException(SerializationInfo info, StreamingContext context) : base(info,
            context)
        {
        }
    }

    /// <summary>
    /// A native method that cannot be interpreted
    /// </summary>
    internal class NativeMethodException : InterpreterExecutionException
    {
        public readonly bool IsComMethod;
        private MethodBase m_method;

        /// <summary>
        /// A null method is allowed and yields a generic message; Method then returns null.
        /// </summary>
        [DebuggerStepThrough]
        internal NativeMethodException(MethodBase method, bool isComMethod = false)
            : base(method != null ? "Cannot interpret native method " + method.FullName + "()" : "Cannot interpret unknown native method")
        {
            m_method = method;
            IsComMethod = isComMethod;
        }

        public MethodBase Method
        {
            get { return m_method; }
        }
    }

    /// <summary>
    /// Not supported since there is no runtime or thread to use in FuncEvaluation
    /// </summary>
    internal class ThreadNotAvailableException : InterpreterExecutionException
    {
        private MethodBase m_method;

        /// <summary>
        /// A null method is handled the same way as in NativeMethodException.
        /// </summary>
        [DebuggerStepThrough]
        internal ThreadNotAvailableException(MethodBase method) :
            base("Unable to interpret " + (method != null ? method.FullName + "()" : "unknown method") +
                    " because no thread is available")
        {
            m_method = method;
        }

        public MethodBase Method
        {
            get { return m_method; }
        }
    }

    /// <summary>
    /// Failed delegate evaluation.
    /// </summary>
    internal class DelegateFuncEvalException : InterpreterExecutionException
    {
        [DebuggerStepThrough]
        internal DelegateFuncEvalException() : base("Failed to FuncEval the delegate; is it being passed a lambda?")
        {
        }
    }

    /// <summary>
    /// An operation the interpreter does not support.
    /// </summary>
    internal class UnsupportedInterpreterOperationException : InterpreterExecutionException
    {
        internal UnsupportedInterpreterOperationException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Hit an unregistered opcode -- if the reader skipped an instruction and moved into a non-opcode area, 
    /// this might occur since everything would be misaligned
    /// </summary>
    internal class InvalidOpCodeException : InterpreterExecutionException
    {
        /// <summary>
        /// No message is given, so Exception supplies its default text.
        /// </summary>
        public InvalidOpCodeException() : base()
        {
        }
    }

    /// <summary>
    /// A FuncEval failed with a specific HRESULT that needs to be propagated
    /// </summary>
    [Serializable]
    internal class FuncEvalException : InterpreterExecutionException
    {
        /// <summary>
        /// Hides Exception.HResult with a read-only accessor; the value is the code passed to the
        /// constructor.
        /// </summary>
        internal new int HResult
        {
            get { return base.HResult; }
        }

        public FuncEvalException(HResult hr)
        {
            // Stored unchanged so the exact FuncEval failure code can be propagated; the message
            // stays the default.
            base.HResult = (int)hr;
        }
    }
}
