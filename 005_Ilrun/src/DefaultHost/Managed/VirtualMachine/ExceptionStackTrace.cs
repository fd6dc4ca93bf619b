/*
 * Records the interpreter's call stack when an exception is raised and renders it as a .NET-style
 * stack trace string. ExceptionStackTrace either snapshots the VM call stack or takes a supplied
 * frame array, keeping one ExceptionStackFrame per frame. EnsureStringCalculated formats the
 * visible frames once and caches the text. Reading StackTrace, and so also GetFrames or TopFrame,
 * clears that cache, so EnsureStringCalculated must run again after such a read before
 * CachedStackTraceString is used. RemovedFrames hides frames from the end of the list without
 * deleting them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Globalization;

namespace Ilrun
{
    /// <summary>
    /// Copy of StackFrame but only as far as the interpreter.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{DebuggerDisplay()}")]
    class ExceptionStackFrame
    {
        Microsoft.VisualStudio.Debugger.Metadata.MethodBase m_method;
        int m_ilOffset;
        bool m_fLastFrameFromForeignException;
        UInt64 m_nativeIP;
        String m_missingModuleName;

        /// <summary>
        /// A null method marks a frame whose module could not be resolved; the formatter then
        /// prints it using missingModuleName.
        /// </summary>
        internal ExceptionStackFrame(Microsoft.VisualStudio.Debugger.Metadata.MethodBase method, int ilOffset, bool fLastFrameFromForeignException, ulong nativeIP, String missingModuleName = null)
        {
            m_method = method;
            m_ilOffset = ilOffset;
            m_fLastFrameFromForeignException = fLastFrameFromForeignException;
            m_nativeIP = nativeIP;
            m_missingModuleName = missingModuleName;
        }

        internal Microsoft.VisualStudio.Debugger.Metadata.MethodBase Method
        {
            get { return m_method; }
        }

        internal int ILOffset
        {
            get { return m_ilOffset; }
        }

        internal UInt64 NativeIP
        {
            get { return m_nativeIP; }
        }

        internal bool IsLastFrameFromForeignException
        {
            get { return m_fLastFrameFromForeignException; }
        }

        internal String MissingModuleName
        {
            get { return m_missingModuleName; }
        }

        String DebuggerDisplay()
        {
            return BaseFrame.FormatStackFrame(m_method, m_ilOffset, m_fLastFrameFromForeignException);
        }
    }

    /// <summary>
    /// The stack for an .NET exception object
    /// </summary>
    class ExceptionStackTrace
    {
        List<ExceptionStackFrame> m_stackTrace;
        
        /// <summary>
        /// Formatted trace text; null means it has not been built yet or was cleared by a read of
        /// StackTrace.
        /// </summary>
        String m_cachedStackTraceString;

        /// <summary>
        /// Snapshots every frame of the VM call stack in the order ToArray yields them, using each
        /// frame's IP as the IL offset; the native IP is 0 and no frame is marked as foreign.
        /// </summary>
        public ExceptionStackTrace(VirtualMachine virtualMachine)
        {
            IVirtualStackFrame[] frames = virtualMachine.CallStack.ToArray();
            m_stackTrace = new List<ExceptionStackFrame>(frames.Length);
            foreach (IVirtualStackFrame frame in frames)
            {
                m_stackTrace.Add(new ExceptionStackFrame(frame.Method, frame.IP, false, 0, null));
            }
        }

        /// <summary>
        /// The list copies the array, so later changes to the caller's array do not affect this
        /// trace.
        /// </summary>
        public ExceptionStackTrace(ExceptionStackFrame[] frames)
        {
            m_stackTrace = new List<ExceptionStackFrame>(frames);
        }

        /// <summary>
        /// Each frame becomes one line, joined by Environment.NewLine with no trailing newline. For
        /// example, a frame prints as '   at N.Outer.Inner.Run[T](Int32 count, String name)',
        /// followed by the file and line text when a location exists.
        /// </summary>
        internal void EnsureStringCalculated(DefaultHost host)
        {
            if (m_cachedStackTraceString != null)
            {
                return;
            }
            // GetFrames reads StackTrace, which clears m_cachedStackTraceString; the cache is set
            // again at the end of this method.
            ExceptionStackFrame[] frames = GetFrames();
            // locations is index-aligned with frames: locations[i] belongs to frames[i] and is
            // null when no symbols place that frame in source.
            SourceLocation[] locations = host.GetSourceLocations(frames);
            // we actually don't have to use host.GetStackTraceString because the frame list is already in the expected order for output
            // though we do need to check for possible changes in formatting
            String sword_at = DefaultHostResources.Word_At;
            String messageFormat = DefaultHostResources.StackTrace_InFileLineNumber;
            bool fFirstLine = true;
            StringBuilder traceBuilder = new StringBuilder(255);

            for (int i = 0; i < frames.Length; i++)
            {
                ExceptionStackFrame stackFrame = frames[i];
                Microsoft.VisualStudio.Debugger.Metadata.MethodBase method = stackFrame.Method;

                // always add newline
                if (fFirstLine)
                {
                    fFirstLine = false;
                }
                else
                {
                    // The separator is added before the missing-module check, so n/a frames still
                    // start on their own line.
                    traceBuilder.Append(Environment.NewLine);
                }

                // construct the string; first, the method name
                if (method == null)
                {
                    // this is an n/a frame, that is we did not have a symbol for the method we're failing at
                    if (string.IsNullOrEmpty(stackFrame.MissingModuleName))
                    {
                        traceBuilder.Append(DefaultHostResources.StackTrace_GenericMissingBinary);
                    }
                    else
                    {
                        traceBuilder.AppendFormat(CultureInfo.InvariantCulture, DefaultHostResources.StackTrace_SpecificMissingBinary, stackFrame.MissingModuleName);
                    }

                    // really, that's it
                    continue;
                }


                // add at method(
                traceBuilder.AppendFormat(CultureInfo.InvariantCulture, "   {0} ", sword_at);

                Microsoft.VisualStudio.Debugger.Metadata.Type declType = method.DeclaringType;
                if (declType != null)
                {
                    // Nested types appear as Outer+Inner in FullName; replacing '+' gives the
                    // dotted form Outer.Inner.
                    traceBuilder.Append(declType.FullName.Replace('+', '.'));
                    traceBuilder.Append(".");
                }

                traceBuilder.Append(method.Name);

                // add type params
                if (method is MethodInfo && ((MethodInfo)method).IsGenericMethod)
                {
                    Microsoft.VisualStudio.Debugger.Metadata.Type[] fmtParams = ((MethodInfo)method).GetGenericArguments();
                    traceBuilder.Append("[");
                    // fFirstParam2 is an int flag that stays 1 until the first argument is
                    // written, so commas fall only between names, as in [T,U].
                    for (int i2 = 0, fFirstParam2 = 1; i2 < fmtParams.Length; i2++)
                    {
                        if (fFirstParam2 == 0)
                        {
                            traceBuilder.Append(",");
                        }
                        else
                        {
                            fFirstParam2 = 0;
                        }

                        // Uses the short Name, not FullName, so System.Int32 prints as Int32;
                        // parameter types below are printed the same way.
                        traceBuilder.Append(fmtParams[i2].Name);
                    }

                    traceBuilder.Append("]");
                }


                // add argument type list
                traceBuilder.Append("(");
                ParameterInfo[] arguments = method.GetParameters();
                bool fFirstParam = true;
                for (int iArg = 0; iArg < arguments.Length; iArg++)
                {
                    if (!fFirstParam)
                    {
                        traceBuilder.Append(", ");
                    }
                    else
                    {
                        fFirstParam = false;
                    }

                    // A parameter whose type is unavailable prints as <UnknownType> followed by
                    // the parameter name.
                    string argumentType = "<UnknownType>";
                    if (arguments[iArg].ParameterType != null)
                    {
                        argumentType = arguments[iArg].ParameterType.Name;
                    }

                    traceBuilder.Append(argumentType + " " + arguments[iArg].Name);
                }
                traceBuilder.Append(")");


                // add location if there's an associated symbols
                if (locations[i] != null)
                {
                    traceBuilder.Append(' ');
                    // The resource format receives the file name and the line as its first and
                    // second arguments; InvariantCulture keeps the number formatting independent
                    // of the thread's culture.
                    traceBuilder.AppendFormat(CultureInfo.InvariantCulture, messageFormat, locations[i].FileName,
                        locations[i].Line);
                }
            }
            m_cachedStackTraceString = traceBuilder.ToString();
        }

        public ExceptionStackFrame[] GetFrames()
        {
            return StackTrace.ToArray();
        }

        public string CachedStackTraceString
        {
            get
            {
                return m_cachedStackTraceString;
            }
        }

        public ExceptionStackFrame TopFrame
        {
            get
            {
                // Index 0 of the visible frames. When no frames remain, the list indexer throws
                // ArgumentOutOfRangeException, and like every StackTrace read this clears the
                // cached string.
                return StackTrace[0];
            }
        }

        /// <summary>
        /// Number of frames hidden from the end of the list; it must not exceed the frame count, or
        /// GetRange throws.
        /// </summary>
        public int RemovedFrames
        {
            get;
            set;
        }

        public List<ExceptionStackFrame> StackTrace
        {
            get
            {
                m_cachedStackTraceString = null;
                // Returns a copy, so callers cannot alter m_stackTrace; for example, 6 frames with
                // RemovedFrames 2 yields frames 0 to 3.
                return m_stackTrace.GetRange(0, m_stackTrace.Count - RemovedFrames);
            }
        }

    }
}
