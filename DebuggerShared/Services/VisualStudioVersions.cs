using System;
using System.Diagnostics;

namespace DebuggerShared.Services
{
    /// <summary>Which Visual Studio the extension runs in (the version of the hosting devenv.exe).</summary>
    public static class VisualStudioVersions
    {
        private static readonly Lazy<Version> HostVersion = new Lazy<Version>(() =>
        {
            FileVersionInfo info = Process.GetCurrentProcess().MainModule.FileVersionInfo;
            return new Version(info.FileMajorPart, info.FileMinorPart);
        });

        /// <summary>Visual Studio 2017 version 15.7 or later (Predict needs its debugger).</summary>
        public static bool GetIsVS15Update7OrLater()
        {
            return HostVersion.Value >= new Version(15, 7);
        }
    }
}
