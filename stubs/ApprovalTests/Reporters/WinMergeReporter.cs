// Stand-in for ApprovalTests 3 (ApprovalTests.Reporters.WinMergeReporter): WinMerge.
namespace ApprovalTests.Reporters
{
    public class WinMergeReporter : GenericDiffReporter
    {
        public WinMergeReporter()
            : base(@"WinMerge\WinMergeU.exe", DEFAULT_ARGUMENT_FORMAT)
        {
        }
    }
}
