using System.Collections.Generic;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Services
{
    /// <summary>The program being debugged, as the debugger's engine shows it: the modules it has loaded.</summary>
    public class DebuggedProcess
    {
        private readonly IDebugProgram2 _program;

        public DebuggedProcess(IDebugProgram2 program)
        {
            _program = program;
        }

        public IEnumerable<IDebugModule2> Modules
        {
            get
            {
                if (_program.EnumModules(out IEnumDebugModules2 modules) != VSConstants.S_OK || modules == null)
                {
                    yield break;
                }
                var module = new IDebugModule2[1];
                uint fetched = 0;
                while (modules.Next(1, module, ref fetched) == VSConstants.S_OK && fetched == 1)
                {
                    yield return module[0];
                }
            }
        }
    }
}
