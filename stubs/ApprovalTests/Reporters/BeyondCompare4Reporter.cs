// Stand-in for ApprovalTests 3 (ApprovalTests.Reporters.BeyondCompare4Reporter): Beyond Compare 4.
namespace ApprovalTests.Reporters
{
    public class BeyondCompare4Reporter : GenericDiffReporter
    {
        public BeyondCompare4Reporter()
            : base(@"Beyond Compare 4\BCompare.exe", DEFAULT_ARGUMENT_FORMAT)
        {
        }
    }
}
