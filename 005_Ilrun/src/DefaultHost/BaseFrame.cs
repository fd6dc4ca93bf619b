using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

    /// <summary>
    /// What every interpreted stack frame shares: its method, its IL offset and its evaluation stack. Subclasses
    /// (<see cref="Frame"/>) hold the arguments and locals.
    /// </summary>
    internal abstract class BaseFrame : IVirtualStackFrame
    {
        private readonly Stack<Slot> m_ilStack = new Stack<Slot>();
        private readonly MethodBase m_method;

        protected BaseFrame(VirtualMachine vm, MethodBase method)
        {
            VM = vm;
            m_method = method;
        }

        public VirtualMachine VM { get; }

        public MethodBase Method
        {
            get { return m_method; }
        }

        public virtual bool IsInterpreted
        {
            get { return true; }
        }

        public int IP { get; set; }

        public virtual void InitForInterpretation(CallArgs args)
        {
            IP = 0;
            m_ilStack.Clear();
        }

        public abstract Slot GetArgument(int index);
        public abstract Type GetArgType(int index);
        public abstract void SetArgument(int index, Slot value);
        public abstract Slot GetArgumentAddress(int index);
        public abstract Slot GetLocalVariable(int index);
        public abstract Type GetLocalType(int index);
        public abstract void SetLocalVariable(int index, Slot value);
        public abstract Slot GetLocalVariableAddress(int index);
        public abstract VirtualAddress GetVAForLocal(int index);
        public abstract VirtualAddress GetVAForArg(int index);
        protected abstract int GetLocalCount();
        protected abstract string FormatLocal(int index);
        protected abstract string FormatArg(int index);

        public Slot Push(Slot value)
        {
            m_ilStack.Push(value);
            return value;
        }

        public Slot Pop()
        {
            if (m_ilStack.Count == 0)
            {
                throw new InterpreterExecutionException("Evaluation stack underflow in " + m_method.Name);
            }
            return m_ilStack.Pop();
        }

        public Slot Peek()
        {
            if (m_ilStack.Count == 0)
            {
                throw new InterpreterExecutionException("Evaluation stack is empty in " + m_method.Name);
            }
            return m_ilStack.Peek();
        }

        public void ClearILStack()
        {
            m_ilStack.Clear();
        }

        /// <summary>
        /// The frame as text: its location, then its arguments, locals and evaluation stack; in safe mode only what
        /// cannot fail (the location and the counts). With code bytes, the IL of the method follows.
        /// </summary>
        public string[] DumpDetailedInformation(bool fIncludeIpMarker, bool fSafeMode, bool fIncludeCodeBytes)
        {
            var lines = new List<string> { FormatStackFrame(m_method, IP, false) + (fIncludeIpMarker ? " <--" : string.Empty) };
            int argCount = m_method.GetParameters().Length + (m_method.IsStatic ? 0 : 1);
            if (fSafeMode)
            {
                lines.Add(string.Format(CultureInfo.InvariantCulture, "  {0} args, {1} locals, {2} on stack", argCount, GetLocalCount(), m_ilStack.Count));
            }
            else
            {
                for (int i = 0; i < argCount; i++)
                {
                    lines.Add("  arg " + i + ": " + FormatArg(i));
                }
                for (int i = 0; i < GetLocalCount(); i++)
                {
                    lines.Add("  local " + i + ": " + FormatLocal(i));
                }
                foreach (Slot s in m_ilStack)
                {
                    lines.Add("  stack: " + s);
                }
            }
            if (fIncludeCodeBytes)
            {
                MethodBody body = m_method.GetMethodBody();
                if (body != null)
                {
                    lines.Add("  IL: " + BitConverter.ToString(body.GetILAsByteArray()));
                }
            }
            return lines.ToArray();
        }

        /// <summary>"Namespace.Type.Method(ParamType, ...) + IL_xxxx", as a stack trace line.</summary>
        internal static string FormatStackFrame(MethodBase method, int ilOffset, bool fLastFrameFromForeignException)
        {
            var sb = new StringBuilder();
            if (method.DeclaringType != null)
            {
                sb.Append(method.DeclaringType.FullName).Append('.');
            }
            sb.Append(method.Name).Append('(');
            sb.Append(string.Join(", ", method.GetParameters().Select(p => p.ParameterType.Name)));
            sb.Append(')');
            sb.AppendFormat(CultureInfo.InvariantCulture, " + IL_{0:X4}", ilOffset);
            if (fLastFrameFromForeignException)
            {
                sb.Append(" (rethrown)");
            }
            return sb.ToString();
        }

        public virtual void Dispose()
        {
            m_ilStack.Clear();
        }
    }
}
