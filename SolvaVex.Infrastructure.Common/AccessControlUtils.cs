using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace SolvaVex.Infrastructure.Common
{
    public static class AccessControlUtils
    {
        /// <summary>Lets every user read and run the file (it is loaded into debugged processes of other users).</summary>
        public static void SetFileAccessToEveryone(string filePath)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                return; // No Windows ACLs here: a new file's mode (umask 022) already lets every user read and run it.
            }
            var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            var security = File.GetAccessControl(filePath);
            security.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.ReadAndExecute, AccessControlType.Allow));
            File.SetAccessControl(filePath, security);
        }
    }
}
