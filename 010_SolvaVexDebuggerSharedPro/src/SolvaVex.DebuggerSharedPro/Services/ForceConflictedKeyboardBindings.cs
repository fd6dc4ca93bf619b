/*
 * At startup, assigns fixed Shift+Alt key bindings in the localized global scope to three commands
 * looked up by ID, replacing whatever bindings they had.
 */
using System;
using System.ComponentModel.Composition;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.DebuggerSharedPro.Services
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    class ForceConflictedKeyboardBindings : IStartable
    {
        public void Start()
        {
            try
            {
                // The scope name is localized, so it is read at run time; each binding string has
                // the form scope::keys.
                string globalScope = global::DebuggerShared.Package.SolvaVexCommands.GetLocalizedGlobalScope();

                global::DebuggerShared.Package.SolvaVexCommands.GetSolvaVexCommandById(1027).Bindings = string.Format("{0}::Shift+Alt+3", globalScope);
                global::DebuggerShared.Package.SolvaVexCommands.GetSolvaVexCommandById(1028).Bindings = string.Format("{0}::Shift+Alt+4", globalScope);
                global::DebuggerShared.Package.SolvaVexCommands.GetSolvaVexCommandById(530).Bindings = string.Format("{0}::Shift+Alt+D", globalScope);
            }
            catch (Exception exc)
            {
                // Failures are logged and swallowed; commands updated before the failure keep
                // their new bindings.
                Logger.SolvaVex.Error("An error occurred while setting keyboard bindings:\r\n" + exc, exc);
            }
        }

        public bool CanWaitForIdle { get { return true; } }
    }
}
