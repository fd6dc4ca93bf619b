// Stand-in for ApprovalTests 3 (ApprovalTests.Reporters.P4MergeTextReporter): Perforce's P4Merge.
namespace ApprovalTests.Reporters
{
    public class P4MergeTextReporter : GenericDiffReporter
    {
        public P4MergeTextReporter()
            : base(@"Perforce\p4merge.exe", DEFAULT_ARGUMENT_FORMAT)
        {
        }
    }
}
