using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator
{
    /// <summary>
    /// Checks a woven assembly with the Windows SDK's PEVerify tool and throws with its report when the IL is not valid.
    /// </summary>
    internal static class PEVerifier
    {
        private const string PEVerifyExecutable = "PEVerify.exe";

        public static void PEVerify(string assemblyPath)
        {
            var peVerifyPath = FindPEVerify();
            if (peVerifyPath == null)
            {
                throw new FileNotFoundException($"{PEVerifyExecutable} was not found in the Windows SDK folders", PEVerifyExecutable);
            }

            var startInfo = new ProcessStartInfo(peVerifyPath, $"\"{assemblyPath}\" /nologo /hresult")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetDirectoryName(assemblyPath)
            };
            using (var process = Process.Start(startInfo))
            {
                string report = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidProgramException($"PEVerify failed for {assemblyPath}:{Environment.NewLine}{report}");
                }
            }
        }

        private static string FindPEVerify()
        {
            var sdkFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Microsoft SDKs", "Windows");
            if (!Directory.Exists(sdkFolder))
            {
                return null;
            }
            return Directory.EnumerateFiles(sdkFolder, PEVerifyExecutable, SearchOption.AllDirectories)
                .OrderByDescending(path => path, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault();
        }
    }
}
