// Stand-in for ApprovalTests 3 (ApprovalTests.Reporters.GenericDiffReporter): a diff tool by its program, looked for
// under Program Files (64- and 32-bit), and the command line that shows two files side by side in it.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ApprovalTests.Reporters
{
    public class GenericDiffReporter
    {
        public const string DEFAULT_ARGUMENT_FORMAT = "\"{0}\" \"{1}\"";

        private readonly string _diffProgram;
        private readonly string _argumentsFormat;

        /// <param name="diffProgram">The program's path under Program Files, or a full path.</param>
        /// <param name="argumentsFormat">The command line: {0} the received file, {1} the approved one.</param>
        public GenericDiffReporter(string diffProgram, string argumentsFormat)
        {
            _diffProgram = diffProgram;
            _argumentsFormat = argumentsFormat;
        }

        public string GetDiffProgram()
        {
            if (Path.IsPathRooted(_diffProgram))
            {
                return _diffProgram;
            }
            var candidates = new[] { Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86 }
                .Select(folder => Path.Combine(Environment.GetFolderPath(folder), _diffProgram))
                .ToList();
            return candidates.FirstOrDefault(File.Exists) ?? candidates[0];
        }

        public virtual LaunchArgs GetLaunchArguments(string approved, string received)
        {
            return new LaunchArgs(GetDiffProgram(), string.Format(_argumentsFormat, received, approved));
        }

        public static void LaunchAsync(LaunchArgs launchArgs)
        {
            Process.Start(launchArgs.Program, launchArgs.Arguments);
        }
    }
}
