/*
 * Identifies a stack frame's code position: the method token and IL offset within a module given
 * by its name and MVID.
 */
using System;

namespace SolvaVex.Infrastructure.Decompilation
{
    public class FrameMethodInfo
    {
        public string MethodName { get; set; }
        public int Token { get; set; }
        public uint ILOffset { get; set; }
        public string ModuleName { get; set; }
        public bool IsTopFrame { get; set; }
        public Guid ModuleMVID { get; set; }
    }
}
