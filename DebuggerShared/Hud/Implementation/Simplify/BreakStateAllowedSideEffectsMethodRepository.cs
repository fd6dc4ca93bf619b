using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud.Implementation.Simplify
{
    /// <summary>
    /// The methods the user let the statement values evaluate although their calls could change the debugged program:
    /// allowed for the current break only, forgotten when the debugger runs on or stops.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BreakStateAllowedSideEffectsMethodRepository
    {
        private readonly HashSet<ISymbol> _methods = new HashSet<ISymbol>();

        [ImportingConstructor]
        public BreakStateAllowedSideEffectsMethodRepository(DebugController debugController)
        {
            try
            {
                debugController.EnterRunMode += (s, e) => _methods.Clear();
                debugController.EnterDesignMode += (s, e) => _methods.Clear();
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public void Add(ISymbol method)
        {
            _methods.Add(method.OriginalDefinition);
        }

        public bool IsAllowed(ISymbol method)
        {
            return method != null && _methods.Contains(method.OriginalDefinition);
        }
    }
}
