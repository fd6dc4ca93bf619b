/*
 * Declares the calls a client makes against a debug session: listing participants, reading values,
 * their children and per-iteration values, exporting a value, and obtaining a new OzDebuggerState
 * after a code change, step in, step out or iteration change. IntelliSense and signature help take
 * the current state plus a method identifier, line and column.
 */
using System;
using System.Collections.Generic;
using SolvaVex.CloudDebugger.Protocol.Export;

namespace SolvaVex.CloudDebugger.Protocol
{
    public interface IDebugSessionServer
    {
        List<OzParticipant> AvailableUsers(Guid sessionId);

        OzBranchValues GetBranchValues(int predictPartID);

        /// <summary>
        /// Values are addressed by the same internal name that ExportValue takes.
        /// </summary>
        OzValue[] GetChildrenOfValue(string valueInternalName);

        OzValue[] GetValuesForEachIteration(int predictPartId);

        OzValueWithSpan GetDataTipValue(Guid stateId, string methodIdentifier, int line, int column);

        OzDebuggerState ToggleShowValuesEverywhere();

        OzExportResult ExportValue(string valueInternalName);

        void ResetDebugSession(Guid sessionId);

        OzDebuggerState GetStateOnChangedCode2(OzTextChangeEvent payload);

        /// <summary>
        /// Stepping calls receive the previous state and return the resulting one.
        /// </summary>
        OzDebuggerState GetStateOnSteppedOut(OzDebuggerState oldState, string methodIdentifier);

        OzDebuggerState GetStateOnSteppedIn(OzDebuggerState oldState, string methodIdentifier, int line, int column);

        OzDebuggerState GetStateOnChangedIteration(int predictPartId, string newIterationIndex);

        Intellisense.OzIntellisenseData GetIntellisense(OzDebuggerState currentState, string methodIdentifier, int line, int column);

        Intellisense.SignatureHelp.SignatureHelpResponse GetSignatureHelp(OzDebuggerState currentState, string methodIdentifier, int line, int column);
    }
}
