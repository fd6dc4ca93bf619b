using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Services.Debugger
{
    /// <summary>
    /// Adapts Visual Studio's shell debugger service, through its internal IDebuggerInternal interface, which Visual
    /// Studio ships in Microsoft.VisualStudio.Debugger.Interop.Internal and which is loaded from there at run time.
    /// </summary>
    internal class DebuggerInternalAdapter : IDebuggerInternalAdapter
    {
        private const string DebuggerInternalTypeName =
            "Microsoft.VisualStudio.Debugger.Interop.Internal.IDebuggerInternal, Microsoft.VisualStudio.Debugger.Interop.Internal";

        private readonly object _shellDebugger;
        private readonly Type _debuggerInternal;

        public DebuggerInternalAdapter(object shellDebugger)
        {
            _shellDebugger = shellDebugger;
            _debuggerInternal = Type.GetType(DebuggerInternalTypeName, true);
        }

        public IDebugStackFrame2 CurrentStackFrame
        {
            get => (IDebugStackFrame2)_debuggerInternal.GetProperty("CurrentStackFrame").GetValue(_shellDebugger);
            set => _debuggerInternal.GetProperty("CurrentStackFrame").SetValue(_shellDebugger, value);
        }

        public uint GetDebuggerOption(DEBUGGER_OPTIONS option)
        {
            var arguments = new[] { InternalOption("GetDebuggerOption", option), (object)0u };
            _debuggerInternal.GetMethod("GetDebuggerOption").Invoke(_shellDebugger, arguments);
            return (uint)arguments[1];
        }

        public void SetDebuggerOption(DEBUGGER_OPTIONS option, uint value)
        {
            _debuggerInternal.GetMethod("SetDebuggerOption").Invoke(_shellDebugger, new[] { InternalOption("SetDebuggerOption", option), value });
        }

        public void GetDebuggerStringOption(DEBUGGER_STRING_OPTIONS option, out string value)
        {
            var arguments = new[] { InternalOption("GetDebuggerStringOption", option), null };
            _debuggerInternal.GetMethod("GetDebuggerStringOption").Invoke(_shellDebugger, arguments);
            value = (string)arguments[1];
        }

        public void SetDebuggerStringOption(DEBUGGER_STRING_OPTIONS option, string value)
        {
            _debuggerInternal.GetMethod("SetDebuggerStringOption").Invoke(_shellDebugger, new[] { InternalOption("SetDebuggerStringOption", option), value });
        }

        // The internal interface takes its own DEBUGGER_OPTIONS (and DEBUGGER_STRING_OPTIONS) enum; its member of the same
        // name is the option.
        private object InternalOption(string methodName, Enum option)
        {
            Type optionType = _debuggerInternal.GetMethod(methodName).GetParameters()[0].ParameterType;
            return Enum.Parse(optionType, option.ToString());
        }

        public IDebugStackFrame2 TopMostStackFrame
        {
            get
            {
                var thread = (IDebugThread2)_debuggerInternal.GetProperty("CurrentThread").GetValue(_shellDebugger);
                if (thread == null ||
                    thread.EnumFrameInfo(enum_FRAMEINFO_FLAGS.FIF_FRAME, 10, out IEnumDebugFrameInfo2 frames) != VSConstants.S_OK)
                {
                    return null;
                }

                var frameInfo = new FRAMEINFO[1];
                uint fetched = 0;
                return frames.Next(1, frameInfo, ref fetched) == VSConstants.S_OK && fetched == 1 ? frameInfo[0].m_pFrame : null;
            }
        }
    }
}
