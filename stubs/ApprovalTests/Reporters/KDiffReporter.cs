// Stand-in for ApprovalTests 3 (ApprovalTests.Reporters.KDiffReporter): KDiff3, which writes the merge back to the approved file.
namespace ApprovalTests.Reporters
{
    public class KDiffReporter : GenericDiffReporter
    {
        public KDiffReporter()
            : base(@"KDiff3\kdiff3.exe", "\"{0}\" \"{1}\" -o \"{1}\"")
        {
        }
    }
}
