// Stand-in for ApprovalTests 3 (ApprovalTests.Reporters.BeyondCompare3Reporter): Beyond Compare 3.
namespace ApprovalTests.Reporters
{
    public class BeyondCompare3Reporter : GenericDiffReporter
    {
        public BeyondCompare3Reporter()
            : base(@"Beyond Compare 3\BCompare.exe", DEFAULT_ARGUMENT_FORMAT)
        {
        }
    }
}
