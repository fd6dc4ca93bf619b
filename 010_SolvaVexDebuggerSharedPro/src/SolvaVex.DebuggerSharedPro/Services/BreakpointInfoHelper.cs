/*
 * Converts a Visual Studio breakpoint into a DebuggerBreakpointInfo: the identifier and extra data
 * are parsed from the breakpoint's Tag string, and the other settings are copied from its
 * properties.
 */
using System;
using DebuggerShared.Services;
using EnvDTE90a;

namespace SolvaVex.DebuggerSharedPro.Services
{
    public static class BreakpointInfoHelper
    {
        /// <exception cref="ArgumentNullException"><paramref name="bp"/> is null</exception>
        /// <exception cref="FormatException">The tag of the specified breakpoint is invalid!</exception>
        public static DebuggerBreakpointInfo FromBreakpoint3(Breakpoint3 bp)
        {
            if (bp == null)
                throw new ArgumentNullException("bp");

            BreakpointIdentifier identifier;
            BreakpointInfoAdditionalDataBase additionalData;
            // Only tags in the format written by the tag helper parse; any other tag becomes a
            // FormatException.
            if (!BreakpointTagHelper.TryParse(bp.Tag, out identifier, out additionalData))
                throw new FormatException("The tag of the specified breakpoint is invalid!");

            return FromBreakpoint3Internal(bp, identifier, additionalData);
        }

        /// <summary>
        /// For callers that have already parsed the tag, so the parse step is skipped; no argument
        /// is checked here.
        /// </summary>
        internal static DebuggerBreakpointInfo FromBreakpoint3Internal(Breakpoint3 bp, BreakpointIdentifier identifier, BreakpointInfoAdditionalDataBase additionalDataBase)
        {
            // Enumerations are cast to int to fit the integer fields, and Location is built from
            // the breakpoint by the location helper.
            return new DebuggerBreakpointInfo(identifier)
            {
                Location = BreakpointLocationHelper.FromBreakpoint3(bp),
                AdditionalData = additionalDataBase,
                Type = (int)bp.Type,
                ConditionType = (int)bp.ConditionType,
                Condition = bp.Condition,
                Language = bp.Language,
                HitCountType = (int)bp.HitCountType,
                HitCountTarget = bp.HitCountTarget,
                Enabled = bp.Enabled,
                BreakWhenHit = bp.BreakWhenHit,
                Message = bp.Message,
                FilterBy = bp.FilterBy
            };
        }
    }
}
