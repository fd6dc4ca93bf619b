// Stand-in for ApprovalTests 3 (ApprovalTests.Reporters.AraxisMergeReporter): Araxis Merge.
namespace ApprovalTests.Reporters
{
    public class AraxisMergeReporter : GenericDiffReporter
    {
        public AraxisMergeReporter()
            : base(@"Araxis\Araxis Merge\Compare.exe", DEFAULT_ARGUMENT_FORMAT)
        {
        }
    }
}
