/*
 * When started, walks a fixed list of DLL file names in the directory that holds this assembly.
 * Each name that exists there is passed to AccessControlUtils.SetFileAccessToEveryone, and each
 * success is logged at debug level. Any exception ends the loop and is logged without showing the
 * error notification UI.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.DebuggerSharedPro.Services.AccessControl
{
    /// <summary>
    /// Exported as a shared IStartable, so the container creates one instance and calls Start on
    /// it.
    /// </summary>
    [Export(typeof(IStartable))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SetAccessControlService : IStartable
    {
        public void Start()
        {
            FixAceessControlList();
        }

        public bool CanWaitForIdle => true;

        private static void FixAceessControlList()
        {
            try
            {
                string assemblyPath = Consts.GetAssemblyPathByType(typeof(SetAccessControlService));
                Logger.SolvaVex.Debug("Start Setting correct permissions for DLLs in full version");
                foreach (string dllName in new List<string>
                {
                    "SolvaVex.Infrastructure.Common.dll",
                    "SolvaVex.Newtonsoft.Json.netstandard.dll",
                    "SolvaVex.Newtonsoft.Json.net461.dll",
                    "SolvaVex.Debugger.Shim.netcore.dll",
                    "SolvaVex.Debugger.Shim.net461.dll",
                    "protobuf-net.dll",
                    "SolvaVex.Debugger.Probe.dll"
                }
                )
                {
                    var filePath = Path.Combine(assemblyPath, dllName);
                    // Names absent from the directory are skipped without logging, so a layout
                    // lacking some of these DLLs is not treated as an error.
                    if (File.Exists(filePath))
                    {
                        AccessControlUtils.SetFileAccessToEveryone(filePath);
                        Logger.SolvaVex.Debug("Setting correct permissions for " + filePath + " succeed");
                    }
                }
            }
            catch (Exception e)
            {
                // The single try wraps the whole loop, so a failure on one file leaves the files
                // after it untouched; the error is only logged.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error", e);
            }
        }
    }
}
