/*
 * Holds the receiver and arguments of an interpreted call. PopArgs pulls them off a VirtualState:
 * the last parameter is popped first, each argument is converted by TryAutoMarshal to its declared
 * parameter type, and for an instance method the receiver under the arguments is popped last.
 * Merge then gives one flat array with the receiver first.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    [ComVisible(true)]
    [System.Diagnostics.DebuggerDisplay("{DebuggerToString()}")]
    class CallArgs
    {
        private Slot m_this;
        private Slot[] m_args;

        #region Debug

        private string DebuggerToString()
        {
            StringBuilder b = new StringBuilder();
            if (m_this == null)
            {
                b.Append("(static)");
            }
            else
            {
                b.AppendFormat("(this={0})", m_this);
            }
            foreach (Slot arg in m_args)
            {
                b.AppendFormat(", ({0})", arg);
            }
            return b.ToString();
        }

        #endregion

        /// <summary>
        /// Shared zero-length array, so the parameterless and receiver-only constructors leave
        /// m_args non-null and DebuggerToString can iterate it.
        /// </summary>
        private static Slot[] s_empty = new Slot[0];

        public CallArgs(Slot slotThis)
        {
            this.m_this = slotThis;
            this.m_args = s_empty;
        }

        public CallArgs(Slot This, params Slot[] Args)
        {
            this.m_this = This;
            this.m_args = Args;
        }

        public CallArgs()
        {
            this.m_args = s_empty;
        }

        public Slot This
        {
            get { return m_this; }
            set { m_this = value; }
        }

        public Slot[] Args
        {
            get { return m_args; }
            set { m_args = value; }
        }

        /// <summary>
        /// Example: This = t and Args = [a, b] give [t, a, b]; with This null the Args array itself
        /// is returned, not a copy.
        /// </summary>
        public Slot[] Merge()
        {
            if (m_this == null)
            {
                return Args;
            }
            else
            {
                Slot[] temp = new Slot[Args.Length + 1];
                Args.CopyTo(temp, 1);
                temp[0] = m_this;
                return temp;
            }
        }

        internal static CallArgs PopArgs(VirtualState state, MethodBase method)
        {
            bool isStatic = method.IsStatic;

            CallArgs callargs = PopInstanceArgs(state, method);

            if (!isStatic)
            {
                // Popped after all arguments because the receiver was pushed before them.
                callargs.This = state.DirectPop();
            }

            return callargs;
        }

        internal static CallArgs PopInstanceArgs(VirtualState state, MethodBase method)
        {
            ParameterInfo[] paramTypes = method.GetParameters();
            int numargs = paramTypes.Length;

            CallArgs callargs = new CallArgs();
            callargs.Args = new Slot[numargs];

            // Counts down because the stack top holds the last argument; with two parameters the
            // first pop fills Args[1], the second Args[0].
            for (int i = numargs - 1; i >= 0; --i)
            {
                Slot arg = state.DirectPop();
                callargs.Args[i] = state.VM.TryAutoMarshal(arg, paramTypes[i].ParameterType);
            }

            callargs.This = null;

            return callargs;
        }
    }
}
