/*
 * On start, makes sure the debugger excludes modules matching "SolvaVex*.dll" from symbol loading
 * on exceptions. It reads the current excluded-modules string option and, if the pattern is
 * absent, writes the option back with the pattern prepended directly to the existing text.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using DebuggerShared.Services.Debugger;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services
{
    internal class SolvaVexSymbolLoadPrevention : IStartable
    {
        public void Start()
        {
            var debuggerInternal = VisualStudioServices.DebuggerInternal;
            var currentOption = DEBUGGER_STRING_OPTIONS.DSO_EXCEPTION_SYMBOL_LOADING_EXCLUDED_MODULES;

            debuggerInternal.GetDebuggerStringOption(currentOption, out var curValue);
            const string solvavexExclusion = "SolvaVex*.dll";

            // This check stops repeated starts from prepending the pattern again.
            if (!curValue.Contains(solvavexExclusion))
            {
                debuggerInternal.SetDebuggerStringOption(currentOption, solvavexExclusion + curValue);
            }
        }

        public bool CanWaitForIdle { get; }
    }
}
