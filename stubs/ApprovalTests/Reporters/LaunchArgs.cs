// Stand-in for ApprovalTests 3 (ApprovalTests.Reporters.LaunchArgs): a program and its command line.
namespace ApprovalTests.Reporters
{
    public class LaunchArgs
    {
        public LaunchArgs(string program, string arguments)
        {
            Program = program;
            Arguments = arguments;
        }

        public string Program { get; }

        public string Arguments { get; }
    }
}
