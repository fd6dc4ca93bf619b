// Stand-in for ApprovalTests 3 (ApprovalTests.Reporters.TortoiseTextDiffReporter): TortoiseSVN's TortoiseMerge.
namespace ApprovalTests.Reporters
{
    public class TortoiseTextDiffReporter : GenericDiffReporter
    {
        public TortoiseTextDiffReporter()
            : base(@"TortoiseSVN\bin\TortoiseMerge.exe", "/base:\"{0}\" /mine:\"{1}\"")
        {
        }
    }
}
