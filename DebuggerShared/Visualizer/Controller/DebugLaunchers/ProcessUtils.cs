using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace DebuggerShared.Visualizer.Controller.DebugLaunchers
{
    /// <summary>
    /// Facts about the debugged process that decide which build of a helper program is started on it.
    /// </summary>
    public static class ProcessUtils
    {
        /// <summary>
        /// The folder ("x86" or "x64") holding the helper program built for the bitness of the process.
        /// </summary>
        public static string Get32BitOr64BitFolderName(int pid)
        {
            return Is64BitProcess(pid) ? "x64" : "x86";
        }

        private static bool Is64BitProcess(int pid)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                // the class byte of the process image's ELF header: 1 for 32-bit, 2 for 64-bit
                using (var image = File.OpenRead($"/proc/{pid}/exe"))
                {
                    image.Position = 4;
                    return image.ReadByte() == 2;
                }
            }

            if (!Environment.Is64BitOperatingSystem)
            {
                return false;
            }

            using (var process = Process.GetProcessById(pid))
            {
                if (!IsWow64Process(process.Handle, out var isWow64))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                return !isWow64;
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWow64Process(IntPtr process, out bool wow64Process);
    }
}
